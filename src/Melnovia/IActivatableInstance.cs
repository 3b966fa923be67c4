namespace Melnovia
{
    /// <summary>
    /// A component of a pooled prefab that is told when its instance is taken from or given back
    /// to the PrefabPoolManager.
    /// </summary>
    public interface IActivatableInstance
    {
        void SetActive(bool active);
    }
}

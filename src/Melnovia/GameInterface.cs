namespace Melnovia
{
    /// <summary>
    /// The game model as MelnoviaMain drives it: InitFromSave once the save is loaded, UpdateInit
    /// each loading frame until Initialized, then Update with the elapsed game time.
    /// </summary>
    public interface GameInterface<T>
    {
        bool Initialized { get; }

        T SaveData { get; }

        void InitFromSave(T saveData, string oldVersion);

        void UpdateInit();

        void Update(float elapsed);
    }
}

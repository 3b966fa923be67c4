namespace Melnovia
{
    /// <summary>
    /// What the loading screen reads from the start (MelnoviaMain&lt;T&gt;).
    /// </summary>
    public interface LoadingModel
    {
        GameLoadingState LoadingState { get; }
    }
}

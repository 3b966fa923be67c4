namespace Melnovia
{
    /// <summary>
    /// Info popups the framework asks the game to show; the names are also localisation keys and,
    /// lower-cased, tracking events.
    /// </summary>
    public enum InfoTypes
    {
        HIDE_INFO,
        CLOUD_SYNC_REQUIRED,
        CLOUD_SYNC_FAILED,
        VIDEO_FAILED,
    }
}

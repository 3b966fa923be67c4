namespace Melnovia
{
    /// <summary>
    /// The loading states in the order they are passed; IsReadyForInfoPopups compares them, so
    /// the order matters.
    /// </summary>
    public enum GameLoadingState
    {
        CHECK_DEPENDENCIES,
        INIT_SCENE,
        WAIT_FOR_LOAD,
        SYNC_IDENTITY,
        SETUP_GAME,
        INIT_VIEW,
        PRIVACY,
        RUNNING,
    }
}

namespace Melnovia
{
    /// <summary>
    /// A reward paid after a rewarded video (DataManager.StartRewardedVideo): RewardId identifies
    /// it across a restart, TransactionId (may be null) is consumed on success.
    /// </summary>
    public interface VideoReward
    {
        string RewardId { get; }

        string Placement { get; }

        string TransactionId { get; }

        void OnAfterVideo(bool success);
    }
}

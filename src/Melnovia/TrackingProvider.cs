/*
 * Declares what one analytics backend must handle: a user id and user properties, exceptions,
 * plain and parameterized events, linear progress, transactions, rewarded videos, and each step of
 * a store purchase from opening the store to receipt validation.
 */
using System;
using System.Collections.Generic;

namespace Melnovia
{
    /// <summary>
    /// One analytics backend; Tracking fans every call out to all registered providers.
    /// </summary>
    public interface TrackingProvider
    {
        void SetUserId(string id);

        void TrackException(string exception, Exception e);

        void TrackEvent(string eventId);

        void TrackEvent(string eventId, Dictionary<string, object> parameters);

        void TrackLinearProgress(string lastStep);

        void TrackTransaction(string transactionId, bool buy, bool consume);

        void TrackRewardedVideo(string placement);

        void TrackRewardedVideoAvailable(float timeSinceStart);

        /// <summary>
        /// The referrer arguments default to null, so an implementer gets null whenever a caller
        /// leaves them out. C# takes the default from the type the call is made through, so a call
        /// through a concrete provider uses that class's own defaults.
        /// </summary>
        void TrackOpenedStore(string referrer = null);

        void TrackClickIAPButton(string transactionId, string referrer = null);

        void TrackPurchaseFlowFinished(bool success, string referrer = null);

        void TrackPurchaseValidationDone(bool success, string transactionId, string currency, int valueInCent, string referrer = null);

        void SetUserProperty(string key, string v);
    }
}

/*
 * Keeps the player's identity and wraps platform services for the rest of the game. Awake marks
 * the player a guest and picks one auth method from the platform name; Start finds or adds a
 * DataManager on the same object, initializes the store and sets LoggedIn. Update then checks each
 * frame: once data is loaded and cloud save is on, a guest takes over a user id and token stored
 * in the save, or registers through DataManager when MelnoviaMain allows it, retrying after a
 * delay on failure. Sign-in, ads and purchases go through Social, Ads and Billing and report to
 * Tracking.
 */
using System;
using System.Collections.Generic;
using Lean;
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// The player's identity, sign-in, rewarded videos, purchases and language on the device's
    /// platform. The player starts as a logged-in guest; with cloud save on, the guest registers
    /// with the game server once the game runs and keeps the user id and auth token it gets.
    /// </summary>
    public class PlatformManager : MonoBehaviour
    {
        /// <summary>
        /// Seconds a failed registration waits before Update tries again; timeToNextRegister counts
        /// it down by Time.deltaTime, and only while the game is ready to register.
        /// </summary>
        private const float REGISTER_RETRY_DELAY = 60f;
        /// <summary>
        /// Cost type of transactions bought with real money; getProduct only builds store products
        /// for definitions whose cost has this type.
        /// </summary>
        private const string IAP_COST_TYPE = "RLM";

        private DataManager dataManager;
        private readonly HashSet<string> signedInAuthMethods = new HashSet<string>();
        /// <summary>
        /// True from the start of a register call until its callback runs; Update skips while it is
        /// set, so at most one registration is in flight, and SyncInProgress reports it.
        /// </summary>
        private bool registering = false;
        /// <summary>
        /// Starts at 0 so the first registration happens as soon as it is allowed; ForceNewUser
        /// resets it to 0 as well.
        /// </summary>
        private float timeToNextRegister = 0f;
        private bool videoAvailabilityTracked = false;

        public bool LoggedIn { get; private set; }
        public bool IsGuest { get; private set; }
        public bool SyncInProgress { get { return registering; } }
        public string UserId { get; private set; }
        public string GameAuthToken { get; private set; }
        public string Username { get; private set; }
        public string SocialId { get; private set; }
        public List<string> ExistingAuthMethods { get; private set; }

        public void Awake()
        {
            IsGuest = true;
            // Only one auth method is listed: GameCenter when the platform name is iOS, GooglePlay
            // for any other platform.
            ExistingAuthMethods = new List<string> { MelnoviaMain.PlatformName == "iOS" ? "GameCenter" : "GooglePlay" };
        }

        public void Start()
        {
            // Update uses dataManager without a null check, so this lookup must run before the
            // first Update, which Start does; a DataManager is added when the object has none.
            dataManager = GetComponent<DataManager>();
            if (dataManager == null)
                dataManager = gameObject.AddComponent<DataManager>();
            Billing.Store.Initialize();
            LoggedIn = true;
            Debug.Log("Logged in as guest");
        }

        public void Update()
        {
            // Nothing to do until the save is loaded, once the player is no longer a guest, while
            // a registration runs, or without cloud save.
            if (!dataManager.DataLoaded || !IsGuest || registering || !dataManager.UseCloudSave)
                return;

            // A registered identity in the save is taken over; otherwise the guest registers once
            // the game may do so, again after a delay when it failed.
            IdentData ident = dataManager.CurrentData.Base;
            // Both id and token must be non-empty; a save holding only one of them counts as
            // unregistered.
            if (ident != null && !string.IsNullOrEmpty(ident.UserId) && !string.IsNullOrEmpty(ident.AuthToken))
            {
                setUser(ident.UserId, ident.AuthToken);
            }
            else if (MelnoviaMain.Instance.IsReadyToRegister)
            {
                // After a failure this counts down from 60 seconds of frame time; with the initial
                // 0 the first ready frame registers at once.
                timeToNextRegister -= Time.deltaTime;
                if (timeToNextRegister <= 0)
                    register();
            }
        }

        private void register()
        {
            registering = true;
            IdentData ident = dataManager.CurrentData.Base;
            string pushToken = ident != null ? ident.PushToken : null;
            // A missing push token or social id is sent as an empty string rather than null.
            dataManager.Register(pushToken ?? string.Empty, SocialId ?? string.Empty, false, (userId, authToken) =>
            {
                // Cleared first in the callback so that after a failure Update can schedule the
                // next attempt.
                registering = false;
                if (!string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(authToken))
                {
                    setUser(userId, authToken);
                }
                else
                {
                    Debug.LogWarning("Registration failed, staying guest");
                    // The player stays a guest, so Update retries after REGISTER_RETRY_DELAY
                    // seconds.
                    timeToNextRegister = REGISTER_RETRY_DELAY;
                }
            });
        }

        private void setUser(string userId, string authToken)
        {
            UserId = userId;
            GameAuthToken = authToken;
            IsGuest = false;
            Debug.Log("Registered user " + userId);
            Tracking.SetUserId(userId);
        }

        /// <summary>
        /// Drops the current user for the given one and starts over: empty credentials give a new
        /// guest with a new game, others switch to that user's game.
        /// </summary>
        public void ForceNewUser(string userId, string authToken)
        {
            // A null or empty user id alone decides guest mode, and the token is then dropped too.
            bool guest = string.IsNullOrEmpty(userId);
            UserId = guest ? null : userId;
            GameAuthToken = guest ? null : authToken;
            IsGuest = guest;
            // Reset so a new guest can register at once instead of waiting out an earlier retry
            // delay.
            timeToNextRegister = 0f;
            if (guest)
                MelnoviaMain.Instance.CreateNewGame();
            else
                MelnoviaMain.Instance.SwitchUser();
        }

        //== sign-in

        public bool IsSignedInWithAuthMethod(string authMethod)
        {
            // Both the local record and the platform's authenticated flag must hold, so a platform
            // sign-out elsewhere makes this false even while the method is still recorded.
            return signedInAuthMethods.Contains(authMethod) && Social.localUser.authenticated;
        }

        public void SocialSignIn(string authMethod)
        {
            signIn(authMethod, null);
        }

        private void signIn(string authMethod, Action onSignedIn)
        {
            // On failure nothing is recorded and onSignedIn is not called, so OnAchievements and
            // OnLeaderboards open no UI.
            Social.localUser.Authenticate(success =>
            {
                if (!success)
                {
                    Debug.LogWarning("Sign-in with " + authMethod + " failed");
                    return;
                }
                signedInAuthMethods.Add(authMethod);
                SocialId = Social.localUser.id;
                Username = Social.localUser.userName;
                Tracking.TrackEvent("SignIn" + authMethod);
                MelnoviaMain.Instance.OnAfterSocialSignIn();
                if (onSignedIn != null)
                    onSignedIn();
            });
        }

        public void SocialSignOut(string authMethod)
        {
            signedInAuthMethods.Remove(authMethod);
            // The platform session is shared by the recorded methods, so it is signed out, and
            // SocialId and Username cleared, only when the last one is removed.
            if (signedInAuthMethods.Count == 0)
            {
                Social.SignOut();
                SocialId = null;
                Username = null;
            }
            Tracking.TrackEvent("SignOut" + authMethod);
        }

        public string SignInIcon(string authMethod)
        {
            // Icon names are the auth method with a suffix, e.g. GooglePlay gives
            // GooglePlaySignIn.
            return authMethod + "SignIn";
        }

        public string AchievementIcon(string authMethod)
        {
            return authMethod + "Achievements";
        }

        public string LeaderboardIcon(string authMethod)
        {
            return authMethod + "Leaderboards";
        }

        /// <summary>
        /// Opens the platform's achievements, signing in first when needed.
        /// </summary>
        public void OnAchievements(string authMethod)
        {
            if (IsSignedInWithAuthMethod(authMethod))
                Social.ShowAchievementsUI();
            else
                signIn(authMethod, Social.ShowAchievementsUI);
        }

        public void OnLeaderboards(string authMethod)
        {
            if (IsSignedInWithAuthMethod(authMethod))
                Social.ShowLeaderboardUI();
            else
                signIn(authMethod, Social.ShowLeaderboardUI);
        }

        //== ads

        public bool IsAdAvailableForPlacement(string placement)
        {
            bool available = Ads.RewardedVideo.IsAvailable(placement);
            // Only the first availability is tracked, with the seconds since startup.
            if (available && !videoAvailabilityTracked)
            {
                videoAvailabilityTracked = true;
                Tracking.TrackRewardedVideoAvailable(Time.realtimeSinceStartup);
            }
            return available;
        }

        public void ShowAd(string placement, Action<bool> onAfterVideo)
        {
            Ads.RewardedVideo.Show(placement, success =>
            {
                if (success)
                    Tracking.TrackRewardedVideo(placement);
                // Called on success and failure alike; tracking only counts completed videos.
                onAfterVideo(success);
            });
        }

        //== purchases

        public bool GetPurchaseProviderInitialized()
        {
            return Billing.Store.Initialized;
        }

        /// <summary>
        /// The store product of a transaction that costs real money ("RLM", the price in cents as a
        /// negative amount); it is added to the store's catalog when first asked for.
        /// </summary>
        private Billing.Product getProduct(string transactionId)
        {
            Billing.Product product = Billing.Store.GetProduct(transactionId);
            // A product is built only once the data is loaded and the transaction is defined;
            // otherwise null comes back and callers treat the transaction as unknown.
            if (product == null && dataManager.DataLoaded && dataManager.ContainsTransactionDefinition(transactionId))
            {
                TransactionDefinition definition = dataManager.GetTransactionDefinition(transactionId);
                if (definition.Cost != null && IAP_COST_TYPE.Equals(definition.Cost.Type))
                {
                    // Real-money costs are stored as negative amounts, so negating gives the
                    // price: a cost of -499 gives 499 cents.
                    product = new Billing.Product { Id = transactionId, PriceInCents = -definition.Cost.Amount };
                    Billing.Store.AddProduct(product);
                }
            }
            return product;
        }

        public string GetAsRealMoneyString(string transactionId)
        {
            Billing.Product product = getProduct(transactionId);
            return product != null ? product.PriceString : string.Empty;
        }

        /// <summary>
        /// Buys the transaction with real money; only a paid purchase executes it.
        /// onAfterPurchase(clientAccepted, serverAccepted, message): there is no server to validate
        /// the receipt, so serverAccepted stays false.
        /// </summary>
        public void Purchase(string transactionId, Action<bool, bool, string> onAfterPurchase)
        {
            Tracking.TrackClickIAPButton(transactionId);
            Billing.Product product = getProduct(transactionId);
            if (product == null)
            {
                Debug.LogWarning("No store product for " + transactionId);
                Tracking.TrackPurchaseFlowFinished(false);
                onAfterPurchase(false, false, "Unknown product " + transactionId);
                return;
            }
            Billing.Store.Purchase(transactionId, (paid, receipt) =>
            {
                Tracking.TrackPurchaseFlowFinished(paid);
                if (!paid)
                {
                    onAfterPurchase(false, false, receipt);
                    return;
                }
                // A null result from executing the transaction counts as not granted, and that
                // outcome goes to both tracking and the caller.
                bool granted = dataManager.ExecuteTransaction(transactionId, true, true) != null;
                Tracking.TrackPurchaseValidationDone(granted, transactionId, product.Currency, product.PriceInCents);
                // The message is the receipt text on the unpaid path but the transaction id here.
                onAfterPurchase(granted, false, transactionId);
            });
        }

        public void RestorePurchases()
        {
            Billing.Store.RestorePurchases(restored =>
            {
                Debug.Log("Restored purchases: " + restored.Count);
            });
        }

        //== language

        public void SetLanguage(string language)
        {
            LeanLocalization.Instance.CurrentLanguage = language;
        }
    }
}

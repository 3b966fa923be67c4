/*
 * Keeps the player's game state in memory, changes inventory through transactions, and writes that
 * state to a local file and to the cloud. LoadAll starts a coroutine that fills a DataModel from
 * the local save and the transaction definitions. It waits frame by frame until every part is set
 * and the platform is logged in, then sets DataLoaded. Each executed transaction changes item
 * amounts through changeItemAmount and is appended to LoggedTransactions. Update then starts
 * SaveToCloud when transactions are pending or the daily sync is due, and saves locally every
 * minute otherwise. The flags saveToCloudInProgress and asyncSaveToCloudScheduled keep saves from
 * overlapping, and a successful upload removes the logged transactions it covered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnbiasedTimeManager;
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Start fetches each provider component from the same GameObject, or adds it there, so Start
    /// has to run before LoadAll or any save call uses them.
    /// </summary>
    public class DataManager : MonoBehaviour
    {
        /// <summary>
        /// This string does two jobs: it is a result Type placeholder in executeTransactionLocally,
        /// and it is the property key that holds an event's token in
        /// GetActiveEventAnnouncementToken.
        /// </summary>
        public const string ACTIVE_EVENT_ANNOUNCEMENT_TOKEN = "ActiveEventAnnouncementToken";
        /// <summary>
        /// PlayerPrefs key under which LastSyncTime is stored as a string; Start reads it back with
        /// double.Parse.
        /// </summary>
        private const string LAST_SYNC_KEY = "LastSync";
        /// <summary>
        /// PlayerPrefs key that holds the RewardId of a started video until the reward is resolved.
        /// Because PlayerPrefs outlives the session, Update can replay a reward left over from an
        /// earlier run.
        /// </summary>
        private const string STARTED_VIDEO_KEY = "StartedVideo";
        private const string GAME_FILENAME = "save.dat";
        /// <summary>
        /// Seconds that must pass since the last save before losing focus or pausing triggers a
        /// synchronous local save.
        /// </summary>
        private const float MIN_SAVE_DELAY = 1f;
        /// <summary>
        /// Seconds between local-only saves in Update when no cloud save is started.
        /// </summary>
        private const float LOCAL_AUTO_SAVE = 60f;
        /// <summary>
        /// 2 * 24 * 60 * 60 = 172800 seconds of unbiased time after the last sync; once they pass,
        /// SyncRequired becomes true.
        /// </summary>
        private const double MAX_SYNC_DELAY = 2 * 24 * 60 * 60; // 2 days
        /// <summary>
        /// 86400 seconds; when SecondsToAutoSync drops below zero, Update starts a cloud save even
        /// if no transactions are pending.
        /// </summary>
        private const double AUTO_SYNC_DELAY = 24 * 60 * 60; // 1 day

        /// <summary>
        /// Null until loadAll finishes and null again after ClearData; most members below
        /// dereference it without a null check.
        /// </summary>
        public DataModel CurrentData;
        /// <summary>
        /// Holds at most one reward per RewardId, because RegisterVideoReward replaces an entry
        /// that has the same id.
        /// </summary>
        private List<VideoReward> VideoRewards = new List<VideoReward>();
        private PlatformManager platformManager;
        private LocalDataProvider localDataProvider;
        private RemoteDataProvider remoteDataProvider;
        private PromotionManager promotionManager;

        /// <summary>
        /// Grows by Time.deltaTime every frame. SyncLocalSave and the minute-based local save reset
        /// it to zero.
        /// </summary>
        private float timeSinceLastSave = 0f;
        /// <summary>
        /// True from the start of a SaveToCloud until its local or remote result is handled. While
        /// it is set, further SaveToCloud calls are refused and marked as pending.
        /// </summary>
        private bool saveToCloudInProgress = false;
        /// <summary>
        /// True while saveToCloudWhenReady waits, either for a running save to end or for its own
        /// save to report back. Both Update and SaveToCloud stand back while it is set.
        /// </summary>
        private bool asyncSaveToCloudScheduled = false;
        /// <summary>
        /// Means logged transactions still wait for an upload. It is recomputed from the log length
        /// after each save attempt.
        /// </summary>
        private bool shouldSaveTransactions = false;
        /// <summary>
        /// Keeps Update from replaying the stored video key while an ad is on screen.
        /// </summary>
        private bool videoInProgress = false;

        /// <summary>
        /// Unbiased time in seconds of the last successful cloud save. Both sync countdowns are
        /// measured from it.
        /// </summary>
        private double lastSyncTime;

        /// <summary>
        /// Set when the local load found no save object at all. It lets Update read the remote
        /// cloud-save switch even for a guest.
        /// </summary>
        private bool isNewPlayer = false;


        public bool DataLoaded { get; private set; }
        public bool UseCloudSave { get; private set; }
        public bool ReadyForSave { get; internal set; }
        public bool IsWaitingForSave { get { return shouldSaveTransactions; } }
        public bool SaveInProgress { get { return saveToCloudInProgress; } }
        public string LastCloudSaveError { get; private set; }
        /// <summary>
        /// Both parts are needed: with cloud save off, SecondsToForcedSync stays at 172800 and
        /// never reaches zero.
        /// </summary>
        public bool SyncRequired { get { return UseCloudSave && SecondsToForcedSync <= 0; } }

        public double SecondsToForcedSync
        {
            // Example with cloud save on and 30 hours since the last sync: 172800 - 108000 =
            // 64800. After 50 hours the value would be negative, so it is clamped to 0. With cloud
            // save off the result is always 172800.
            get { return Math.Max(MAX_SYNC_DELAY - (UseCloudSave ? UnbiasedTime.Instance.timeInSeconds - LastSyncTime : 0), 0); }
        }

        public double SecondsToAutoSync
        {
            // The result is not clamped and goes negative once the interval has passed. Example:
            // 25 hours after the last sync gives 86400 - 90000 = -3600, which makes Update sync.
            // With cloud save off the value stays at 86400, so there is never a timed sync.
            get { return Math.Min(AUTO_SYNC_DELAY, MAX_SYNC_DELAY) - (UseCloudSave ? UnbiasedTime.Instance.timeInSeconds - LastSyncTime : 0); }
        }

        public double LastSyncTime
        {
            get
            {
                return lastSyncTime;
            }
            set
            {
                lastSyncTime = value;
                // The setter stores the value in PlayerPrefs so the countdowns carry over to the
                // next start; code that writes the field directly skips this.
                PlayerPrefs.SetString(LAST_SYNC_KEY, value.ToString());
            }
        }


        // Use this for initialization
        public void Start()
        {
            // Stays false until it is set from outside this class. SaveToCloud, local autosave and
            // pause saves all wait on it.
            ReadyForSave = false;

            // Each provider is reused if the GameObject already carries one, and is added
            // otherwise.
            localDataProvider = GetComponent<LocalDataProvider>();
            if (localDataProvider == null)
                localDataProvider = gameObject.AddComponent<LocalDataProvider>();
            remoteDataProvider = GetComponent<RemoteDataProvider>();
            if (remoteDataProvider == null)
                remoteDataProvider = gameObject.AddComponent<RemoteDataProvider>();
            platformManager = GetComponent<PlatformManager>();
            if (platformManager == null)
                platformManager = gameObject.AddComponent<PlatformManager>();
            promotionManager = GetComponent<PromotionManager>();
            if (promotionManager == null)
                promotionManager = gameObject.AddComponent<PromotionManager>();

            // Without a stored value the last sync counts as time 0. With cloud save on,
            // SecondsToAutoSync is then already negative and the first Update after loading starts
            // a sync.
            lastSyncTime = PlayerPrefs.HasKey(LAST_SYNC_KEY) ? double.Parse(PlayerPrefs.GetString(LAST_SYNC_KEY)) : 0;
            // This is the provider's default. Update can switch it on later from a remote
            // constant.
            UseCloudSave = remoteDataProvider.UseCloudSave;
        }

        public void Update()
        {
            // The time counts up even before the data is loaded.
            timeSinceLastSave += Time.deltaTime;
            if (DataLoaded)
            {
                // A stored video key while no video runs means the ad flow ended without
                // onAfterVideo, for example in an earlier session. The reward is then treated as
                // successful.
                if (!videoInProgress && PlayerPrefs.HasKey(STARTED_VIDEO_KEY))
                {
                    executeVideoReward(true);
                }

                // Becomes true only with cloud save on, since SecondsToAutoSync stays at 86400
                // otherwise.
                bool syncRequired = SecondsToAutoSync < 0;

                // A cloud save starts only when no save is running or scheduled and the unbiased
                // clock has not failed. It also needs either pending transactions while
                // ReadyForSave, or a due sync. SaveToCloud still refuses a due sync while
                // ReadyForSave is false, unless a user switch is in progress.
                if (!saveToCloudInProgress && !asyncSaveToCloudScheduled && ((shouldSaveTransactions && ReadyForSave) || syncRequired) && !UnbiasedTime.Instance.failed)
                {
                    // The callback only logs. Clearing the log and resetting the flags happen
                    // inside SaveToCloud.
                    SaveToCloud((localSaved, remoteSaved) =>
                    {
                        if (!localSaved && ReadyForSave)
                            Debug.LogError("Local save failed!");
                        if (UseCloudSave && platformManager.LoggedIn && !remoteSaved && ReadyForSave)
                            Debug.LogWarning("Remote save failed. " + CurrentData.LoggedTransactions.Count + " transactions will be stored locally for a later save");
                    });
                }
                else if (timeSinceLastSave > LOCAL_AUTO_SAVE && ReadyForSave)
                {
                    // Runs only in frames where no cloud save was started. It writes the same data
                    // as a cloud save but does not upload it.
                    localDataProvider.SaveData(GAME_FILENAME, CurrentData.Savedata, CurrentData.LoggedTransactions, CurrentData.Items, CurrentData.Base, (error, zippedData) =>
                    {
                        if (!string.IsNullOrEmpty(error))
                            Debug.Log("Local save error: " + error);
                    });
                    // The timer resets as soon as the write starts, not when it finishes, so a
                    // slow or failing write is not retried every frame.
                    timeSinceLastSave = 0f;
                }
            }

            // The remote switch can only turn cloud save on, because of the !UseCloudSave guard.
            // It is read once Constants is ready, for players who are not guests or who had no
            // save.
            if(isNewPlayer || !platformManager.IsGuest)
            {
                if (!UseCloudSave && Constants.Instance.Ready)
                {
                    UseCloudSave = Constants.Instance.GetRemoteBool(Constants.Type.UseCloudSave.ToString());
                    Debug.Log("Use CloudSave for new player: " + UseCloudSave);
                    isNewPlayer = false;
                }
            }
        }

        /// <summary>
        /// Writes synchronously, unlike SaveData. It is used on pause, on focus loss and after a
        /// failed upload, where an asynchronous write might not finish.
        /// </summary>
        public void SyncLocalSave()
        {
            if (DataLoaded)
            {
                Debug.Log("Local save started...");
                localDataProvider.SyncSaveData(GAME_FILENAME, CurrentData.Savedata, CurrentData.LoggedTransactions, CurrentData.Items, CurrentData.Base);
                Debug.Log("Local save done");
                timeSinceLastSave = 0;
            }
        }

        private void OnApplicationPause(bool pause)
        {
            // The MIN_SAVE_DELAY check keeps a quick pause after a save from writing the file
            // again.
            if (pause && ReadyForSave && timeSinceLastSave > MIN_SAVE_DELAY)
            {
                SyncLocalSave();
            }
        }

        private void OnApplicationFocus(bool focus)
        {
            // Losing focus takes the same path as pausing.
            if (!focus && ReadyForSave && timeSinceLastSave > MIN_SAVE_DELAY)
            {
                SyncLocalSave();
            }
        }

        /// <summary>
        /// The DataModel is filled by two provider callbacks. The loop below polls it every frame,
        /// so it works whether the callbacks run at once or later.
        /// </summary>
        private IEnumerator loadAll<GameData>() where GameData : new()
        {
            bool saveFound = false;
            DataModel model = new DataModel();
            localDataProvider.LoadData<CoreData<GameData>>(GAME_FILENAME, (error, tempDataModel, inventory) =>
            {
                // A missing save, or one that is not a CoreData<GameData>, is replaced by a fresh
                // default object. This keeps model.Savedata non-null, which the wait loop needs.
                model.Savedata = tempDataModel.Savedata as CoreData<GameData> ?? new CoreData<GameData>();
                model.LoggedTransactions = tempDataModel.LoggedTransactions ?? new List<Transaction>();
                model.Items = inventory ?? new Dictionary<string, InventoryItem>();
                model.Base = tempDataModel.Base;

                // False both for a missing save and for one of the wrong type. Later it triggers a
                // cloud save for players who are not guests.
                saveFound = !(tempDataModel.Savedata as CoreData<GameData> == null);
                // Transactions left from an earlier session are queued for upload right away.
                shouldSaveTransactions = model.LoggedTransactions.Count > 0;

                // Checks the raw object, so a save of the wrong type does not count as a new
                // player.
                isNewPlayer = tempDataModel.Savedata == null;
            });
            // The outer key is the user bucket and the inner key is the transaction id. Both are
            // copied into each definition, so later code can read them without the dictionaries.
            localDataProvider.LoadTransactionDefinitions(allDefinitions =>
            {
                foreach(KeyValuePair<string, Dictionary<string, TransactionDefinition>> setPair in allDefinitions)
                {
                    Dictionary<string, TransactionDefinition> transactionsInBucket = setPair.Value;
                    foreach(KeyValuePair<string, TransactionDefinition> transactionPair in transactionsInBucket)
                    {
                        transactionPair.Value.UserBucket = setPair.Key; 
                        transactionPair.Value.TransactionId = transactionPair.Key;
                        // A default Cost lets later code read Cost.Type, Cost.Amount and
                        // Cost.StartAmount on every definition.
                        if(transactionPair.Value.Cost == null)
                            transactionPair.Value.Cost = new TransactionDefinition.TransactionCost();

                        if(transactionPair.Value.RandomResults != null && transactionPair.Value.RandomResults.Count > 0)
                        {
                            for(int i = 0; i < transactionPair.Value.RandomResults.Count; i++)
                            {
                                TransactionDefinition.TransactionRandomResult randomResult = transactionPair.Value.RandomResults[i];
                                bool chanceList = randomResult.Chances != null && randomResult.Chances.Count > 0;
                                bool tagList = randomResult.Tags != null && randomResult.Tags.Count > 0;
                                // When a chance list exists it wins; otherwise the tag weights are
                                // normalized.
                                if(chanceList)
                                {
                                    //normalize chance list
                                    float chanceSum = 0;
                                    for(int j = 0; j < randomResult.Chances.Count; j++)
                                    {
                                        chanceSum += randomResult.Chances[j].Chance;
                                    }

                                    for(int j = 0; j < randomResult.Chances.Count; j++)
                                    {
                                        TransactionDefinition.TransactionRandomResultEntry entry = randomResult.Chances[j];
                                        // Example: chances 2, 3 and 5 sum to 10 and become 0.2,
                                        // 0.3 and 0.5. ExecuteTransactionAsync walks them as a
                                        // cumulative sequence.
                                        entry.NormalizedChance = entry.Chance / chanceSum;
                                    }
                                }
                                else
                                {
                                    // normalize tag weights
                                    float weightSum = 0;
                                    // The weights go into a new dictionary, because the loops
                                    // iterate over Tags. Example: a:1 and b:3 become a:0.25 and
                                    // b:0.75.
                                    Dictionary<string, float> normalizedTags = new Dictionary<string, float>();
                                    foreach(KeyValuePair<string, float> entry in randomResult.Tags)
                                    {
                                        weightSum += entry.Value;
                                        normalizedTags.Add(entry.Key, 0);
                                    }
                                    foreach(KeyValuePair<string, float> entry in randomResult.Tags)
                                    {
                                        normalizedTags[entry.Key] = entry.Value / weightSum;
                                    }
                                    randomResult.Tags = normalizedTags;
                                }
                            }
                        }
                    }
                }

                // After this call model.TransactionsReady can turn true, which is one of the
                // conditions the wait loop checks.
                model.SetTransactionDefinitions(allDefinitions);
            });

            //wait until all data in model is set
            while (model.Savedata == null || !model.TransactionsReady ||
                    model.LoggedTransactions == null || model.Items == null || 
                    !platformManager.LoggedIn)
            {
                // Yields one frame per check. Loading also waits for the platform login, not only
                // for the data.
                yield return 1;
            }

            // CurrentData is published only after every part has been set.
            CurrentData = model;

            //at startup, rollback any async transactions (these must be performed online)
            for(int i = CurrentData.LoggedTransactions.Count - 1; i >= 0; i--)
            {
                // Walks the log from its end because rollbackAsyncTransaction removes entries from
                // it. There is one rollback attempt per logged entry whose definition has random
                // results.
                Transaction loggedTransaction = CurrentData.LoggedTransactions[i];
                if(CurrentData.ContainsTransactionDefinition(loggedTransaction.TransactionId))
                {
                    TransactionDefinition transactionDefinition = GetTransactionDefinition(loggedTransaction.TransactionId);
                    if(transactionDefinition.RandomResults != null && transactionDefinition.RandomResults.Count > 0)
                    {
                        rollbackAsyncTransaction(loggedTransaction.TransactionId);
                    }
                }
            }

            // From here on Update runs its save logic and video replay.
            DataLoaded = true; 

            // With no usable local save, a player who is not a guest is saved to the cloud at
            // once.
            if (!saveFound && !MelnoviaMain.Instance.PlatformManager.IsGuest)
                SaveToCloud((local, remote) =>
                {
                    Debug.Log("sync after missing local save " + local + ", " + remote);
                });
        }

        public void LoadAll<GameData>() where GameData : new()
        {
            // Returns at once; callers find out that loading is done by polling DataLoaded.
            StartCoroutine(loadAll<GameData>());
        }

        /// <summary>
        /// The callback receives (localSaved, remoteSaved).
        /// </summary>
        public void SaveToCloud(Action<bool, bool> doneCallback)
        {
            // A refused save is marked as pending, so Update tries again later. The callback is
            // called at once with (false, false).
            if (saveToCloudInProgress || asyncSaveToCloudScheduled || (!ReadyForSave && !MelnoviaMain.Instance.UserSwitchInProgress))
            {
                shouldSaveTransactions = true;
                doneCallback.Invoke(false, false);
                return;
            }
            else
            {
                saveToCloudInProgress = true;
                // Transactions are logged with SaveCount + 1. Example: SaveCount is 4, so pending
                // entries carry 5. This save raises the count to 5 and, on success, removes
                // entries with SaveCount 5 or less. Entries logged during the upload get 6 and
                // stay.
                SerializedSaveType saveData = CurrentData.Savedata as SerializedSaveType;
                long newSaveCount = saveData.SaveCount + 1;
                // This value is kept to compare with LastUpdateTime after a failed upload.
                double lastUpdateTimeBeforeSave = saveData.LastUpdateTime;
                saveData.SaveCount = newSaveCount;

                Debug.Log("Saving savegame and " + CurrentData.LoggedTransactions.Count + " transactions to cloud. SaveCount: " + newSaveCount + ", Time: " + lastUpdateTimeBeforeSave);
                // The local write always comes first, and its zipped output is what gets uploaded.
                localDataProvider.SaveData(GAME_FILENAME, CurrentData.Savedata, CurrentData.LoggedTransactions, CurrentData.Items, CurrentData.Base, (error, zippedData) =>
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.Log("Local save error: " + error);
                        doneCallback.Invoke(false, false);
                        saveToCloudInProgress = false;
                    }
                    else if (UseCloudSave && platformManager.LoggedIn && !platformManager.IsGuest && !UnbiasedTime.Instance.failed)
                    {
                        // The upload happens only with cloud save on, a logged-in player who is
                        // not a guest, and a working unbiased clock. The other case below reports
                        // (true, false).
                        remoteDataProvider.SaveToCloud(zippedData, errorMessage =>
                        {
                            LastCloudSaveError = errorMessage;
                            bool saveFinished = string.IsNullOrEmpty(errorMessage);
                            // The callback runs while saveToCloudInProgress is still true, so a
                            // SaveToCloud started from inside it is refused.
                            doneCallback.Invoke(true, saveFinished);

                            int clearedTransactions = 0;
                            // The loop removes entries from the front and stops at the first newer
                            // one. Entries are appended in order of SaveCount, so every covered
                            // entry comes first.
                            while (saveFinished && CurrentData.LoggedTransactions.Count > 0 && CurrentData.LoggedTransactions[0].SaveCount <= newSaveCount)
                            {
                                CurrentData.LoggedTransactions.RemoveAt(0);
                                clearedTransactions++;
                            }

                            // The save object is read again after the upload, so the values below
                            // come from what CurrentData holds now.
                            saveData = CurrentData.Savedata as SerializedSaveType;
                            if (saveFinished)
                            {
                                Debug.Log("Cloud save done. Validated " + clearedTransactions + " transactions...");
                                // Resetting LastSyncTime restarts both the forced-sync and the
                                // auto-sync countdown.
                                LastSyncTime = UnbiasedTime.Instance.timeInSeconds;
                            }
                            else
                            {
                                // After a failed upload the state is written to disk at once,
                                // together with the transactions that stay in the log.
                                SyncLocalSave();

                                double serverTime = saveData.LastUpdateTime;
                                // Example: 5000 before the save and 4700 now give a diff of 300. A
                                // nonzero diff, a loaded save and an error without "Code 0"
                                // together show the sync popup with that time.
                                double diff = lastUpdateTimeBeforeSave - serverTime;
                                Debug.Log("Time from server: " + serverTime + ", Diff: " + diff);
                                if (MelnoviaMain.Instance.IsReadyForInfoPopups && saveData != null && !errorMessage.Contains("Code 0") && diff != 0)
                                    MelnoviaMain.Instance.ShowInfoPopup(InfoTypes.CLOUD_SYNC_FAILED, errorMessage, LocaHelper.AsTimeString((float)diff));
                            }

                            saveToCloudInProgress = false;
                            // Transactions that remain, after a failure or logged during the
                            // upload, keep the save pending.
                            shouldSaveTransactions = CurrentData.LoggedTransactions.Count > 0;
                        });
                    }
                    else
                    {
                        doneCallback.Invoke(true, false);
                        saveToCloudInProgress = false;
                        // Without cloud save or login, the pending flag is cleared even if
                        // transactions remain, so Update does not try again every frame.
                        shouldSaveTransactions = CurrentData.LoggedTransactions.Count > 0 && (UseCloudSave && platformManager.LoggedIn);
                    }
                });
                // Runs right after the local write starts, not when it finishes.
                Tracking.SetUserProperty("SecondsSinceStart", saveData.LastUpdateTime.ToString());
            }
        }

        public void Register(string deviceId, string identId, bool updateOnly, System.Action<string, string> doneCallback)
        {
            // Registration needs ReadyForSave and loaded constants. Otherwise a non-null callback
            // gets (null, null) at once.
            if (ReadyForSave && Constants.Instance.Ready)
            {
                string userBucket = Constants.Instance.GetRemoteString("UserBucket");
                remoteDataProvider.Register(deviceId, identId, userBucket, updateOnly, doneCallback);
            }
            else if (doneCallback != null)
                doneCallback(null, null);
        }

        public bool ContainsTransactionDefinition(string transactionId)
        {
            // This lookup and the ones below forward to CurrentData, so they need loaded data.
            return CurrentData.ContainsTransactionDefinition(transactionId);
        }

        public TransactionDefinition GetTransactionDefinition(string transactionId)
        {
            return CurrentData.GetTransactionDefinition(transactionId);
        }

        public TransactionDefinition[] GetTransactionDefinitionsWithProperty(string property)
        {
            return CurrentData.GetTransactionDefinitionsWithProperty(property);
        }

        public TransactionDefinition[] GetTransactionDefinitionsWithTag(string tag)
        {
            return CurrentData.GetTransactionDefinitionsWithTag(tag);
        }

        public TransactionDefinition[] GetTransactionDefinitionsWithTags(List<string> tags)
        {
            return CurrentData.GetTransactionDefinitionsWithTags(tags);
        }

        public double GetTimeToNextChange(string itemName)
        {
            // Returns the seconds until the next timed change of this item, or -1 when it has no
            // ChangeOverTime or is capped.
            TransactionDefinition currentTransaction = GetTransactionDefinition(itemName);
            double lastChangeTime = 0;
            // An item that is not in the inventory counts from time 0.
            if (CurrentData.Items.ContainsKey(itemName))
                lastChangeTime = CurrentData.Items[itemName].LastUpdate;
            int amount = GetItemAmount(itemName);
            if (currentTransaction.ChangeOverTime != null && !isCapped(amount, currentTransaction))
            {
                double currenTimeInSeconds = (CurrentData.Savedata as SerializedSaveType).LastUpdateTime;
                double secondsSinceLastSave = currenTimeInSeconds - lastChangeTime;
                // Example: timer 600, last change at 1000, save time 2450. 1450 % 600 = 250
                // seconds into the current tick, so the result is 350.
                double timeSinceLastChange = secondsSinceLastSave % currentTransaction.ChangeOverTime.Timer;
                return currentTransaction.ChangeOverTime.Timer - timeSinceLastChange;
            }
            else
                return -1;
        }

        public string GetActiveEventAnnouncementToken()
        {
            // Returns null without loaded data, without event definitions, or when the chosen
            // event lacks the token property.
            SerializedSaveType saveData = CurrentData != null ? CurrentData.Savedata as SerializedSaveType : null;
            if (saveData == null)
                return null;

            TransactionDefinition[] eventTransactions = GetTransactionDefinitionsWithProperty(PromotionManager.IS_EVENT_ANNOUNCEMENT);
            if (eventTransactions == null || eventTransactions.Length == 0)
                return null;

            TransactionDefinition currentEvent = null;
            double currentEventEnd = 0;
            for (int i = 0; i < eventTransactions.Length; i++)
            {
                TransactionDefinition eventDef = eventTransactions[i];
                double eventEnd = promotionManager.GetPromoEnd(saveData, eventDef.TransactionId);
                // Picks the event with the latest promo end. A tie keeps the earlier definition,
                // and an end of 0 or less is never picked.
                if (eventEnd > currentEventEnd)
                {
                    currentEventEnd = eventEnd;
                    currentEvent = eventDef;
                }
            }

            if(currentEventEnd > 0 && currentEvent != null && currentEvent.Properties != null && currentEvent.Properties.ContainsKey(ACTIVE_EVENT_ANNOUNCEMENT_TOKEN))
            {
                return currentEvent.Properties[ACTIVE_EVENT_ANNOUNCEMENT_TOKEN];
            }
            else
            {
                return null;
            }
        }

        public int GetItemAmount(string itemName, double secondsAgo = 0, double transactionTime = 0)
        {
            // A transactionTime of 0 means the save's current LastUpdateTime.
            if (transactionTime == 0)
                transactionTime = (CurrentData.Savedata as SerializedSaveType).LastUpdateTime;
            TransactionDefinition currentTransaction = GetTransactionDefinition(itemName);
            double lastChangeTime = 0;
            int amount;
            if (CurrentData.Items.ContainsKey(itemName))
            {
                InventoryItem item = CurrentData.Items[itemName];
                lastChangeTime = item.LastUpdate;
                amount = item.Amount;
            }
            else
            {
                // An item not yet in the inventory starts at Cost.StartAmount, with its last
                // change at time 0.
                amount = currentTransaction.Cost.StartAmount;
            }
            if (currentTransaction.ChangeOverTime != null)
            {
                double time = transactionTime - secondsAgo;
                double timeSinceLastSave = time - lastChangeTime;
                // The cast applies to the elapsed time, then integer division follows. Example:
                // stored 3, last change 1000, time 2300, timer 600, +1 per tick: 1300 / 600 = 2
                // ticks give 5.
                int changeCount = (int)timeSinceLastSave / currentTransaction.ChangeOverTime.Timer;
                amount += changeCount * currentTransaction.ChangeOverTime.Amount;
                // The clamp also applies to stored amounts, so a value above Max is read as Max.
                amount = Mathf.Clamp(amount, currentTransaction.ChangeOverTime.Min, currentTransaction.ChangeOverTime.Max);
            }
            return amount;
        }

        private bool isCapped(int amount, TransactionDefinition transaction)
        {
            // Not capped means the change can still move the amount: rising below Max, or falling
            // above Min. An Amount of 0 always counts as capped. Example: +1 per tick, Max 5,
            // amount 5 is capped.
            return !(transaction.ChangeOverTime.Amount > 0 && amount < transaction.ChangeOverTime.Max
              || transaction.ChangeOverTime.Amount < 0 && amount > transaction.ChangeOverTime.Min);
        }

        private bool changeItemAmount(string itemName, int amount, double transactionTime)
        {
            TransactionDefinition currentTransaction = GetTransactionDefinition(itemName);
            InventoryItem item;
            // The first change of an item creates its inventory entry with the start amount. This
            // happens before the check below that can refuse the change.
            if (!CurrentData.Items.ContainsKey(itemName))
            {
                item = new InventoryItem();
                item.Type = itemName;
                item.Amount = currentTransaction.Cost.StartAmount;
                CurrentData.Items[itemName] = item;
            }
            item = CurrentData.Items[itemName];

            int currentItemAmount = GetItemAmount(itemName, 0, transactionTime);
            // A change that would take the amount below zero returns false and leaves the amount
            // unchanged.
            if (currentItemAmount + amount < 0)
                return false;

            //Add additional amount
            int additionalAmount = 0;
            if (currentTransaction.Properties.ContainsKey("AdditionalPercent"))
            {
                int additionalAmountModifier = GetItemAmount(currentTransaction.Properties["AdditionalPercent"], 0, transactionTime);
                // Integer math: an amount of 10 with a percent item at 25 gives 10 * 25 / 100 = 2.
                // Properties must be non-null here.
                additionalAmount = amount * additionalAmountModifier / 100;
            }
            if (currentTransaction.Properties.ContainsKey("AdditionalAmount"))
            {
                additionalAmount += GetItemAmount(currentTransaction.Properties["AdditionalAmount"], 0, transactionTime);
            }

            // The stored amount includes the timed change up to transactionTime. LastUpdate is
            // moved below so those ticks are not counted again.
            item.Amount = currentItemAmount + amount + additionalAmount;

            // AutoApply turns the whole new amount into the Result item at once and empties this
            // item. Example: 3 held and Result.Amount 10 add 30 of Result.Type.
            if (currentTransaction.Properties.ContainsKey("AutoApply") && currentTransaction.Result != null)
            {
                string rewardTransaction = currentTransaction.Result.Type;
                changeItemAmount(rewardTransaction, item.Amount * currentTransaction.Result.Amount, transactionTime);
                item.Amount = 0;
            }

            if (currentTransaction.ChangeOverTime != null)
            {
                // Whether it was capped is judged on the amount before this change. If it was
                // changing, partial progress is kept: timer 600, last 1000, now 2450 gives
                // LastUpdate 2200. If it was capped, the timer starts again at transactionTime.
                if (!isCapped(currentItemAmount, currentTransaction))
                {
                    double lastChangeTime = item.LastUpdate;

                    double secondsSinceLastSave = transactionTime - lastChangeTime;
                    double timeSinceLastChange = secondsSinceLastSave % currentTransaction.ChangeOverTime.Timer;

                    item.LastUpdate = transactionTime - timeSinceLastChange;
                }
                else
                {
                    item.LastUpdate = transactionTime;
                }
            }
            return true;
        }

        private Transaction executeTransactionLocally(TransactionDefinition transactionDefinition, bool buy, bool consume, double transactionTime, int amount)
        {
            // Steps run in this order: pay the cost, add the bought item, consume, then apply the
            // results. A failing step undoes the earlier steps that ran and returns null. Only
            // success logs a transaction.
            string transactionId = transactionDefinition.TransactionId;

            bool buyComplete = false;
            bool consumeComplete = false;

            if (buy)
            {
                // The cost is paid for every unit: Cost.Amount * amount is taken from the
                // Cost.Type item.
                bool buyChange = changeItemAmount(transactionDefinition.Cost.Type, -transactionDefinition.Cost.Amount * amount, transactionTime);
                if (!buyChange)
                {
                    Debug.LogError("Amount to small to buy item: " + transactionDefinition.Cost.Type);
                    return null;
                }
                buyComplete = changeItemAmount(transactionId, amount, transactionTime);
            }

            // One per unit unless ConsumeAll takes everything held. With 4 held and amount 1, that
            // is -4.
            int consumeAmount = 1;
            if (consume)
            {
                if (transactionDefinition.Properties.ContainsKey("ConsumeAll"))
                    consumeAmount = GetItemAmount(transactionId);
                // Consuming can fail when the player holds too little, which also covers a buy
                // that did not add the item.
                consumeComplete = changeItemAmount(transactionId, -consumeAmount * amount, transactionTime);
                if (!consumeComplete)
                {
                    Debug.LogError("No item to consume: " + transactionId);
                    if (buyComplete)
                        changeItemAmount(transactionId, -amount, transactionTime);
                    if (buy)
                        changeItemAmount(transactionDefinition.Cost.Type, transactionDefinition.Cost.Amount * amount, transactionTime);
                    return null;
                }
                //if we request a cosumption, we have to execute result. if we want only to
                //consume the item, but not to get a result, transaction must be strict
                //with result property and properties cannot be empty mustn't be empty
                bool resultTagSet = transactionDefinition.Properties.ContainsKey("ResultTag") && transactionDefinition.Properties.ContainsKey("ResultValue");

                // Every definition carrying the tag is set to exactly ResultValue. Example:
                // ResultValue 1 adds 1 to an item at 0 and takes 2 from an item at 3.
                if (resultTagSet)
                {
                    string resultTag = transactionDefinition.Properties["ResultTag"];
                    int resultValue = int.Parse(transactionDefinition.Properties["ResultValue"]);
                    TransactionDefinition[] transactionDefinitions = GetTransactionDefinitionsWithTag(resultTag);
                    bool resultComplete = true;
                    for (int i = 0; i < transactionDefinitions.Length; i++)
                    {
                        string currentTransactionId = transactionDefinitions[i].TransactionId;
                        int toAdd = resultValue - GetItemAmount(currentTransactionId, 0, transactionTime);
                        // The &= records any failure, but the loop still visits every tagged
                        // definition.
                        if (toAdd != 0)
                            resultComplete &= changeItemAmount(currentTransactionId, toAdd, transactionTime);
                    }

                    if (!resultComplete)
                    {
                        Debug.LogError("Applying ResultTag failed: " + transactionId);
                        if (buyComplete)
                            changeItemAmount(transactionId, -amount, transactionTime);
                        if (buy)
                            changeItemAmount(transactionDefinition.Cost.Type, transactionDefinition.Cost.Amount * amount, transactionTime);
                        if (consumeComplete)
                            changeItemAmount(transactionId, consumeAmount * amount, transactionTime);

                        return null;
                    }
                }
                else
                {

                    // Result, if set, is applied first; otherwise the Results list is walked from
                    // its start. resultIndex is advanced before each step and selects the next
                    // entry from Results.
                    TransactionDefinition.TransactionResult transactionResult = transactionDefinition.Result;
                    int resultIndex = 0;
                    if (transactionResult == null && transactionDefinition.Results != null && transactionDefinition.Results.Count > 0)
                    {
                        transactionResult = transactionDefinition.Results[resultIndex];
                    }
                    while (transactionResult != null)
                    {
                        ++resultIndex;
                        string resultId = transactionResult.Type;
                        // This placeholder resolves to the token of the current event. With no
                        // active event the entry is skipped, not treated as a failure.
                        if (resultId.Equals(ACTIVE_EVENT_ANNOUNCEMENT_TOKEN))
                        {
                            resultId = GetActiveEventAnnouncementToken();
                            if (string.IsNullOrEmpty(resultId))
                            {
                                // skip result
                                transactionResult = transactionDefinition.Results != null && transactionDefinition.Results.Count > resultIndex ? transactionDefinition.Results[resultIndex] : null;
                                continue;
                            }
                        }
                        // Each result is multiplied by the number of units.
                        bool resultChange = changeItemAmount(resultId, transactionResult.Amount * amount, transactionTime);
                        if (!resultChange)
                        {
                            Debug.LogError("Item reward failed: " + transactionId);
                            if (buyComplete)
                                changeItemAmount(transactionId, -amount, transactionTime);
                            if (buy)
                                changeItemAmount(transactionDefinition.Cost.Type, transactionDefinition.Cost.Amount * amount, transactionTime);
                            if (consumeComplete)
                                changeItemAmount(transactionId, consumeAmount * amount, transactionTime);
                            return null;
                        }
                        if (transactionDefinition.Results != null && transactionDefinition.Results.Count > resultIndex)
                        {
                            transactionResult = transactionDefinition.Results[resultIndex];
                        }
                        else
                        {
                            transactionResult = null;
                        }
                    }
                }
            }

            // Only a transaction whose steps all succeeded reaches the log.
            return addTransactionAndSave(transactionDefinition, buy, consume, transactionTime, amount);
        }

        private Transaction addTransactionAndSave(TransactionDefinition transactionDefinition, bool buy, bool consume, double transactionTime, int amount)
        {
            // Nothing is written here; the save happens later, when Update sees
            // shouldSaveTransactions.
            SerializedSaveType saveData = CurrentData.Savedata as SerializedSaveType;
            //Transaction will contain User´s based DB´s ID (or more precise "setId"(based on Constants's transactionVersion)) as it's users at transaction time
            string setId = Constants.Instance.GetInt(Constants.Type.TransactionsVersion) + "|" + transactionDefinition.UserBucket;
            // The entry is tagged with the number the next save will have, which is what
            // SaveToCloud's cleanup compares against.
            Transaction transaction = new Transaction(transactionDefinition.TransactionId, transactionTime, saveData.SaveCount + 1, setId, buy, consume, amount);
            CurrentData.LoggedTransactions.Add(transaction);
            shouldSaveTransactions = true;

            // Tracking is recorded per logged transaction, before any save.
            Tracking.TrackTransaction(transactionDefinition.TransactionId, buy, consume);

            return transaction;
        }

        private void rollbackAsyncTransaction(string transactionId)
        {
            TransactionDefinition transactionDefinition = GetTransactionDefinition(transactionId);
            // Only the newest unresolved consume, the one with no Info, is undone. One item is given
            // back as if consumed once, and the entry is removed from the log.
            Transaction lastTransaction = CurrentData.LoggedTransactions.LastOrDefault(e => e.TransactionId.Equals(transactionId)
                                                                                            && string.IsNullOrEmpty(e.Info) && (e.Flags & 2) != 0);
            if (lastTransaction != null)
            {
                // The item is given back at the logged entry's own timestamp, so the timed change
                // is counted from the time of the original change.
                changeItemAmount(transactionId, 1, lastTransaction.Timestamp);
                CurrentData.LoggedTransactions.Remove(lastTransaction);
                Debug.Log("Rolback of transaction " + transactionId);
            }
        }

        public Transaction ExecuteTransaction(string transactionId, bool buy = false, bool consume = true, int amount = 1)
        {
            // The save's LastUpdateTime serves as the transaction time. The definition must exist,
            // and the result is null if any step failed.
            double transactionTime = (CurrentData.Savedata as SerializedSaveType).LastUpdateTime;

            TransactionDefinition transactionDefinition = GetTransactionDefinition(transactionId);

            return executeTransactionLocally(transactionDefinition, buy, consume, transactionTime, amount);
        }

        /**
         * Executes a transaction, but does not perform it entirely
         *  -- in case of a regular transaction, it executes the transaction (and invokes the callback)
         *  -- in case of an async transaction, it performs the part locally to check if it succeeds and then asks
         *      the server for its definite result, which invokes the callback
         */
        public void ExecuteTransactionAsync(string transactionId, bool buy, bool consume, Action<TransactionDefinition.TransactionResult[]> randomRewardCallback)
        {
            // This timestamp is used later to find the server's copy of the transaction, within
            // one second.
            double transactionTime = (CurrentData.Savedata as SerializedSaveType).LastUpdateTime;

            TransactionDefinition transactionDefinition = GetTransactionDefinition(transactionId);

            Transaction transaction = executeTransactionLocally(transactionDefinition, buy, consume, transactionTime, 1);

            // A local failure reports null to the callback at once, and nothing is logged.
            if (transaction == null)
            {
                randomRewardCallback.Invoke(null);
                return;
            }

            // Without cloud save the random rolls happen here, and the callback runs before the
            // method returns.
            if(!UseCloudSave)
            {
                // do random rolls locally:
                transaction.Info = "";
                // One slot per random result; a slot stays null if no option was chosen.
                TransactionDefinition.TransactionResult[] results = new TransactionDefinition.TransactionResult[transactionDefinition.RandomResults.Count];
                for(int i = 0; i < transactionDefinition.RandomResults.Count; i++)
                {
                    TransactionDefinition.TransactionRandomResult randomResult = transactionDefinition.RandomResults[i];
                    bool chanceList = randomResult.Chances != null && randomResult.Chances.Count > 0;
                    if(chanceList)
                    {
                        // Cumulative selection: with 0.2, 0.3, 0.5 and a roll of 0.45, subtracting
                        // gives 0.25 and then -0.05, so the second option wins. If rounding keeps
                        // the roll from going negative, the last option stays chosen.
                        float randomSelection = UnityEngine.Random.Range(0f, 1f);
                        TransactionDefinition.TransactionRandomResultEntry chosenOption = null;
                        for(int j = 0; j < randomResult.Chances.Count; j++)
                        {
                            chosenOption = randomResult.Chances[j];
                            randomSelection -= chosenOption.NormalizedChance;
                            if(randomSelection < 0)
                                break;
                        }

                        if(chosenOption != null)
                        {
                            results[i] = chosenOption;
                            Debug.Log("Rolled random chance reward: " + chosenOption.Amount + " " + chosenOption.Type);
                            changeItemAmount(chosenOption.Type, chosenOption.Amount, transactionTime);
                            // Info uses "Type:Amount" entries joined by '|', the same format
                            // parsed from the server below. A non-empty Info also keeps
                            // rollbackAsyncTransaction from matching this entry.
                            transaction.Info += chosenOption.Type + ":" + chosenOption.Amount + (i == transactionDefinition.RandomResults.Count - 1 ? "" : "|");
                        }
                    }
                    else
                    {
                        // tag set
                        float randomSelection = UnityEngine.Random.Range(0f, 1f);
                        // The tag is chosen the same cumulative way from the normalized weights.
                        // Then one definition carrying that tag is picked, with an exclusive upper
                        // bound on the index.
                        string chosenTag = null;
                        foreach(KeyValuePair<string, float> choice in randomResult.Tags)
                        {
                            chosenTag = choice.Key;
                            randomSelection -= choice.Value;
                            if(randomSelection < 0)
                                break;
                        }

                        if(!string.IsNullOrEmpty(chosenTag))
                        {
                            TransactionDefinition[] definitions = GetTransactionDefinitionsWithTag(chosenTag);
                            int randomIndex = UnityEngine.Random.Range(0, definitions.Length);
                            TransactionDefinition chosen = definitions[randomIndex];
                            // A RandomResult Amount of 0 means one unit.
                            TransactionDefinition.TransactionResult reward = new TransactionDefinition.TransactionResult { Type = chosen.TransactionId, Amount = randomResult.Amount != 0 ? randomResult.Amount : 1 };
                            results[i] = reward;
                            Debug.Log("Rolled random tag reward: " + reward.Amount + " " + reward.Type);
                            changeItemAmount(reward.Type, reward.Amount, transactionTime);
                            transaction.Info += reward.Type + ":" + reward.Amount + (i == transactionDefinition.RandomResults.Count - 1 ? "" : "|");
                        }
                    }
                }
                // These rolled results have already been added to the inventory.
                randomRewardCallback.Invoke(results);
                return;
            }

            // With cloud save on, the server decides: the transaction is uploaded, and the result
            // comes from the returned transactions.
            StartCoroutine(saveToCloudWhenReady((local, remote) =>
            {
                if (!local || !remote)
                {
                    // The logged entry still has an empty Info, so the rollback finds it, gives
                    // one item back and removes it.
                    rollbackAsyncTransaction(transaction.TransactionId);
                    randomRewardCallback.Invoke(null);
                    return;
                }
                
                // The match needs the same id, a non-empty Info, and a timestamp less than a
                // second from the local one.
                Transaction chosenTransactionFromServer = CurrentData.TransactionsFromServer.FirstOrDefault(e => e.TransactionId.Equals(transaction.TransactionId)
                                                                & !string.IsNullOrEmpty(e.Info)
                                                                & Math.Abs(e.Timestamp - transaction.Timestamp) < 1); // can be a little off
                if (chosenTransactionFromServer == null)
                {
                    Debug.LogError("Random transaction from server not found!");
                    randomRewardCallback.Invoke(null);
                    return;
                }

                // Example: "Gold:50|Gem:2" becomes two results, Gold 50 and Gem 2. These results
                // are only reported here; nothing is added to the inventory.
                string[] results = chosenTransactionFromServer.Info.Split('|');
                TransactionDefinition.TransactionResult[] chosenResults = new TransactionDefinition.TransactionResult[results.Length];
                for (int i = 0; i < results.Length; i++)
                {
                    string[] randomResultString = results[i].Split(':');
                    chosenResults[i] = new TransactionDefinition.TransactionResult { Type = randomResultString[0], Amount = int.Parse(randomResultString[1]) };
                }
                randomRewardCallback.Invoke(chosenResults);
            }));
        }

        private IEnumerator saveToCloudWhenReady(Action<bool, bool> callback)
        {
            // Only one scheduled save can wait at a time; a second caller gets (false, false) at
            // once.
            if (asyncSaveToCloudScheduled)
            {
                callback.Invoke(false, false);
                yield break;
            }

            asyncSaveToCloudScheduled = true;
            // The flag stays set while waiting, so Update and other callers do not start a save in
            // between.
            yield return new WaitWhile(() => saveToCloudInProgress);
            // The flag is cleared before calling SaveToCloud, which would otherwise refuse the
            // save.
            asyncSaveToCloudScheduled = false;

            bool saveToCloudDone = false;
            bool resLocal = false;
            bool resRemote = false;
            SaveToCloud((local, remote) =>
            {
                resLocal = local;
                resRemote = remote;
                saveToCloudDone = true;
            });

            // The flag is set again until this save's callback reports back.
            asyncSaveToCloudScheduled = true;
            yield return new WaitWhile(() => !saveToCloudDone);
            asyncSaveToCloudScheduled = false;

            // remote save failed, but could have reached the server
            if (resLocal && !resRemote)
            {
                // The save is retried once, and the original callback goes straight to
                // SaveToCloud. The caller then gets that attempt's result, which may again be
                // (true, false).
                Debug.LogWarning("Received error, try again");
                SaveToCloud(callback);
                yield break;
            }

            callback.Invoke(resLocal, resRemote);
        }

        private void executeVideoReward(bool success)
        {
            // The stored key is removed after each registered reward with that id. If no reward
            // matches, the key stays.
            string rewardId = PlayerPrefs.GetString(STARTED_VIDEO_KEY);
            for (int i = 0; i < VideoRewards.Count; i++)
            {
                VideoReward videoReward = VideoRewards[i];
                if (videoReward.RewardId.Equals(rewardId))
                {
                    videoReward.OnAfterVideo(success);
                    if (success)
                    {
                        // On success the reward's own transaction is consumed, if it has one, and
                        // "AdsViewed" is bought once.
                        if (!string.IsNullOrEmpty(videoReward.TransactionId))
                            ExecuteTransaction(videoReward.TransactionId, false, true);
                        ExecuteTransaction("AdsViewed", true, false);
                    }
                    PlayerPrefs.DeleteKey(STARTED_VIDEO_KEY);

                    // A failed video shows a popup only when popups are allowed at that moment.
                    if (!success && MelnoviaMain.Instance.IsReadyForInfoPopups)
                    {
                        MelnoviaMain.Instance.ShowInfoPopup(InfoTypes.VIDEO_FAILED, rewardId, videoReward.TransactionId);
                    }
                }
            }
        }

        private void onAfterVideo(bool success)
        {
            // The flag is cleared before the reward is resolved, so Update can handle the key
            // again if it is still present.
            videoInProgress = false;
            executeVideoReward(success);
        }

        public bool StartRewardedVideo(VideoReward reward)
        {
            // Returns false without starting anything when the placement has no ad.
            bool available = platformManager.IsAdAvailableForPlacement(reward.Placement);
            if (!available)
                return false;

            videoInProgress = true;
            platformManager.ShowAd(reward.Placement, onAfterVideo);
            // The RewardId goes into PlayerPrefs, so a video whose callback never arrives is
            // rewarded later by Update.
            PlayerPrefs.SetString(STARTED_VIDEO_KEY, reward.RewardId);
            return true;
        }

        public void RegisterVideoReward(VideoReward reward)
        {
            // A reward with the same id is replaced, so executeVideoReward resolves each id only
            // once.
            VideoReward oldReward = VideoRewards.FirstOrDefault(e => e.RewardId.Equals(reward.RewardId));
            if (oldReward != null)
            {
                Debug.Log("Replacing existing video reward " + reward.RewardId);
                VideoRewards.Remove(oldReward);
            }
            VideoRewards.Add(reward);
        }

        public void GameCenterAuth(string gameCenterPlayerId, string identityId, string gameCenterToken, Action<string, bool> callback)
        {
            // Runs the provider's Game Center sign-in as a coroutine on this component; the
            // callback is passed through unchanged.
            StartCoroutine(remoteDataProvider.DoGameCenterAuth(gameCenterPlayerId, identityId, gameCenterToken, callback));
        }

        public void SyncCompleteAfterFail()
        {
            // Writes the field directly, which resets both countdowns for this session, while
            // PlayerPrefs keeps the older value.
            lastSyncTime = UnbiasedTime.Instance.timeInSeconds;
        }

        public void ClearData()
        {
            // After this, DataLoaded is false and CurrentData is null, so LoadAll has to run again
            // before transactions or saves.
            CurrentData = null;
            LastCloudSaveError = null;
            LastSyncTime = 0;
            saveToCloudInProgress = shouldSaveTransactions = DataLoaded = ReadyForSave = false;
            localDataProvider.DeleteLocalSave(GAME_FILENAME);
            UnbiasedTime.Instance.SetTime(0);
            // DeleteAll removes every PlayerPrefs key, including the sync time written just above
            // and any started video key.
            PlayerPrefs.DeleteAll();
            // The cloud-save choice goes back to the provider's default.
            UseCloudSave = remoteDataProvider.UseCloudSave;
        }

        public string GetCurrentPromo(string promoProperty = null)
        {
            SerializedSaveType saveData = CurrentData != null ? CurrentData.Savedata as SerializedSaveType : null;
            // Returns null without a loaded save, while ReadyForSave is false, or when the promo
            // is not a known transaction definition.
            if (saveData == null || !ReadyForSave)
                return null;

            string currentPromo = promotionManager.GetCurrentPromo(saveData, promoProperty);

            if (currentPromo == null || !CurrentData.ContainsTransactionDefinition(currentPromo))
                return null;

            return currentPromo;
        }

        public float GetRemainingPromoTime(string promoName = null)
        {
            SerializedSaveType saveData = CurrentData != null ? CurrentData.Savedata as SerializedSaveType : null;
            // Returns 0 without a loaded save; otherwise the manager's value is converted to
            // float.
            if (saveData == null)
                return 0F;
            return (float)promotionManager.GetRemainingPromoTime(saveData, promoName);
        }

        public float GetTimeToPromoStart(string promoName)
        {
            SerializedSaveType saveData = CurrentData != null ? CurrentData.Savedata as SerializedSaveType : null;
            // Same rules as GetRemainingPromoTime: 0 without a loaded save.
            if (saveData == null)
                return 0F;
            return (float)promotionManager.GetTimeToPromoStart(saveData, promoName);
        }

        public void ConsumePromo(string promoName, bool inactiveToo = false)
        {
            SerializedSaveType saveData = CurrentData != null ? CurrentData.Savedata as SerializedSaveType : null;
            // Does nothing without a loaded save.
            if (saveData == null)
                return;

            promotionManager.ConsumePromo(saveData, promoName, inactiveToo);
        }

        public bool HadPromo(string promoName)
        {
            SerializedSaveType saveData = CurrentData != null ? CurrentData.Savedata as SerializedSaveType : null;
            // Without a loaded save this reports that the promo was never had.
            if (saveData == null)
                return false;
            return promotionManager.HadPromo(saveData, promoName);
        }



    }
}

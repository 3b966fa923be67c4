/*
 * Drives the app's start-up as a state machine and then runs the game loop once loading ends. Each
 * GameLoadingState maps to one StateImpl built in Awake. Start enters the dependency check, and
 * each state's Update decides when to call TransitionTo. Loading moves through scene setup, data
 * loading, identity sync, game setup, view setup and privacy consent before RUNNING. The running
 * state feeds the game and its view a time step from the unbiased clock and guards against that
 * clock going backwards. Around this, the Unity Update shows or hides the cloud-sync popup,
 * mirrors save readiness into DataManager and paces revenue tracking, while the public overrides
 * let other code restart loading at a chosen state.
 */
using Slash.Unity.DataBind.Core.Presentation;
using System;
using System.Collections.Generic;
using Slash.Unity.DataBind.Ext.Unity.UI;
using UnityEngine;
using UnbiasedTimeManager;
using Newtonsoft.Json;

namespace Melnovia {
    public abstract class MelnoviaMain<GameData> : MelnoviaMain, LoadingModel
        where GameData : new() {
        public ContextHolder GameContextHolder;
        public ContextHolder LoadingContextHolder;

        public GameInterface<GameData> Game;

        public bool IsSuspended = false;

        TenjinSetup tenjinSetup;

        public abstract void OnInitGameModel();
        public abstract void OnInitGameContext();

        RootContext gameContext;
        public RootContext GameContext {
            get { return gameContext; }
            set {
                gameContext = value;
                // Pushing the new context into the holder lets bound UI see it. Without a holder,
                // only the field changes.
                if (GameContextHolder != null) {
                    GameContextHolder.Context = value;
                }
            }
        }
        LoadingContext loadingContext;
        public LoadingContext LoadingContext {
            get { return loadingContext; }
            set {
                loadingContext = value;
                if (LoadingContextHolder != null) {
                    LoadingContextHolder.Context = value;
                }
            }
        }

        public GameLoadingState LoadingState { get; private set; }

        /// <summary>
        /// Saving is allowed only once loading has reached RUNNING.
        /// </summary>
        public override bool IsReadyForSave {
            get { return LoadingState == GameLoadingState.RUNNING; }
        }

        public override bool UserSwitchInProgress {
            get { return userSwitchInProgress; }
        }

        private abstract class StateImpl
		{
            protected MelnoviaMain<GameData> parent;

            public StateImpl(MelnoviaMain<GameData> parent) {
                this.parent = parent;
            }

            public virtual void EnterState() { }
            public virtual void LeaveState() { }
            public virtual void Update(float elapsed) { }
        }

        private class CheckDependenciesState : StateImpl
        {
            /// <summary>
            /// Set from the dependency-check callback. The transition itself waits for the next
            /// Update, so it runs inside the frame loop.
            /// </summary>
            bool firebaseReady = false;

            public CheckDependenciesState(MelnoviaMain<GameData> parent) : base(parent) { }

            public override void EnterState() {
              Firebase.CheckDependencies(() => {
                firebaseReady = true;
              });
            }

            /// <summary>
            /// Leaving this state creates the platform and data managers, which every later state
            /// uses.
            /// </summary>
            public override void LeaveState() {
              parent.AfterDependenciesReady();
            }

            public override void Update(float elapsed) {
                parent.LoadingContext.Update(elapsed);
                if (firebaseReady) {
                    parent.TransitionTo(GameLoadingState.INIT_SCENE);
                }
            }
        }

        private class InitSceneState : StateImpl
        {
            public InitSceneState(MelnoviaMain<GameData> parent) : base(parent) { }

            public override void Update(float elapsed) {
                parent.LoadingContext.Update(elapsed);
                // Passes straight through after one frame.
                parent.TransitionTo(GameLoadingState.WAIT_FOR_LOAD);
            }
        }

        private class WaitForLoadGameState : StateImpl
        {
            public WaitForLoadGameState(MelnoviaMain<GameData> parent) : base(parent) { }

            /// <summary>
            /// The model is initialised before loading starts. CreateNewGame also re-enters this
            /// state.
            /// </summary>
            public override void EnterState() {
                parent.OnInitGameModel();
                parent.DataManager.LoadAll<GameData>();
            }

            public override void Update(float elapsed) {
                parent.LoadingContext.Update(elapsed);
                if (parent.DataManager.DataLoaded && Constants.Instance.Ready) {
                    parent.TransitionTo(GameLoadingState.SYNC_IDENTITY);
                }
            }
        }

        private class SyncIdentityGameState : StateImpl
        {
            public SyncIdentityGameState(MelnoviaMain<GameData> parent) : base(parent) { }

            public override void Update(float elapsed) {
                parent.LoadingContext.Update(elapsed);
                // Holds loading while a user switch or platform sync is running. SwitchUser sets
                // the first of these flags.
                if (!parent.UserSwitchInProgress && !parent.PlatformManager.SyncInProgress) {
                    parent.TransitionTo(GameLoadingState.SETUP_GAME);
                }
            }
        }

        private class SetupGameState : StateImpl
        {
            bool outdatedEventSent = false;

            public SetupGameState(MelnoviaMain<GameData> parent) : base(parent) { }

            /// <summary>
            /// LoadGameFromStorage needs the data loaded in WAIT_FOR_LOAD.
            /// </summary>
            public override void EnterState() {
                parent.LoadGameFromStorage();
                parent.tenjinSetup = parent.GetComponent<TenjinSetup>();
                if (parent.tenjinSetup == null)
                    parent.tenjinSetup = parent.gameObject.AddComponent<TenjinSetup>();
            }

            public override void Update(float elapsed) {
                parent.Game.UpdateInit();
                parent.LoadingContext.Update(elapsed);
                // An outdated build stops here and never reaches INIT_VIEW.
                if (parent.Game.Initialized) {
                    if (!Constants.Instance.IsOutdated) {
                        parent.TransitionTo(GameLoadingState.INIT_VIEW);
                    } else {
                        // The flag is never reset, and the state object lives as long as this
                        // component, so the event is tracked at most once per component.
                        if (!outdatedEventSent) {
                            Dictionary<string, object> parameters = new Dictionary<string, object> ();
                            parameters["LocalVersion"] = Constants.Instance.GetFullVersion();
                            Tracking.TrackEvent ("OutdatedVersion", parameters);
                            outdatedEventSent = true;
                        }
                    }
                }
            }
        }

        private class InitViewState : StateImpl
        {
            public InitViewState(MelnoviaMain<GameData> parent) : base(parent) { }

            public override void EnterState() {
                // OnInitGameContext is expected to set GameContext. A null context on the next
                // Update is treated as a fatal loading error.
                parent.OnInitGameContext();
            }

            public override void Update(float elapsed) {
                // Failure path: tracks the error with the user id or "0", opens a support email
                // and quits.
                if (parent.GameContext == null) {
                  Dictionary<string, object> parameters = new Dictionary<string, object>();
          				parameters["UserId"] = (parent.PlatformManager.UserId ?? "0");
          				Tracking.TrackEvent("LoadingFailed", parameters);
          		    PrivacyHelper.SendEmailToSupport("Game crash", "Unhandled loading error", null);
            				Application.Quit();
            				return;
				        }

                parent.Game.UpdateInit();
                parent.LoadingContext.Update(elapsed);

                // Waits for both the view and the unbiased clock before asking for consent.
                if (parent.GameContext.Initialized && UnbiasedTime.Instance.initialized) {
                    parent.TransitionTo(GameLoadingState.PRIVACY);
                }
            }
        }

        private class PrivacyState : StateImpl
        {
            TransactionDefinition[] privacyDefinitions;

            public PrivacyState(MelnoviaMain<GameData> parent) : base(parent) { }

            public override void EnterState() {
                privacyDefinitions = parent.DataManager.GetTransactionDefinitionsWithProperty("Privacy");
                // Checking on entry lets a player who already consented move on to RUNNING within
                // the same call.
                checkConsent();
            }

            /// <summary>
            /// Any privacy item with a positive amount counts as consent. With no privacy
            /// definitions at all, there is nothing to consent to and loading proceeds. Otherwise
            /// the check repeats each Update until consent is granted.
            /// </summary>
            private void checkConsent() {
                for (int i = 0; i < privacyDefinitions.Length; ++i) {
                    if (parent.DataManager.GetItemAmount(privacyDefinitions[i].TransactionId) > 0) {
                        parent.TransitionTo(GameLoadingState.RUNNING);
                        break;
                    }
                }
                if (privacyDefinitions.Length == 0) {
                    parent.TransitionTo(GameLoadingState.RUNNING);
                }
            }

            public override void Update(float elapsed) {
                parent.Game.UpdateInit();
                parent.LoadingContext.Update(elapsed);
                checkConsent();
            }
        }

        private class RunningState : StateImpl
        {
            private double lastUpdateTime;
            private bool triggerCloudSave = false;

            public RunningState(MelnoviaMain<GameData> parent) : base(parent) { }

            public override void EnterState() {
                // Collects garbage left over from loading once, before play starts.
                GC.Collect();

                var saveData = parent.DataManager.CurrentData.Savedata as SerializedSaveType;
                // Seeds the clock baseline from the save, so the first step covers time spent
                // away.
                lastUpdateTime = saveData.LastUpdateTime;
                Debug.Log("lastUpdateTime " + lastUpdateTime);
                parent.LoadingContext.Update(0);
                parent.GameContext.Update(0);
                Update(0);
            }
        
			      public override void Update(float elapsed) {
				        //update firstday/unique day tracking:
				        var saveData = parent.DataManager.CurrentData.Savedata as SerializedSaveType;
				        Tracking.UpdateFirstAndUniqueDayTracking (saveData.LastUpdateTime);
				        //continue in normal event loop:
                double curTime = UnbiasedTimeManager.UnbiasedTime.Instance.timeInSeconds;
                float dt = 0;
                // A baseline of 0 or less gives a zero step instead of the whole clock value.
                if (lastUpdateTime > 0) {
                    dt = (float)(curTime - lastUpdateTime);
                }
                // A backward step is never passed to the game. Baseline 1000 and clock 900 give
                // -100, which is above -900, so the baseline moves to 900 and play continues.
                // Baseline 5000 and clock 3000 give -2000; with cloud save on and no save pending,
                // the clock is set back to the saved time and a cloud save is requested.
                if (dt < 0) {
                    if (dt < -15 * 60 && parent.DataManager.UseCloudSave) {
                        // While a save is pending the baseline is kept, so the check repeats on
                        // the next frame.
                        if (!parent.DataManager.IsWaitingForSave) {
                            Debug.LogWarning("Negative time step: " + dt);
                            Dictionary<string, object> parameters = new Dictionary<string, object>();
                            parameters["Timediff"] = dt;
                            Tracking.TrackEvent("negative_time", parameters);
                            UnbiasedTimeManager.UnbiasedTime.Instance.SetTime(saveData.LastUpdateTime);
                            triggerCloudSave = true;
                        }
                    } else {
                        lastUpdateTime = curTime;
                    }
                    dt = 0;
                } else {
                    lastUpdateTime = curTime;
                }

                parent.Game.Update(dt);
                parent.GameContext.Update(dt);

                // The saved time never moves backwards.
                saveData.LastUpdateTime = Math.Max(lastUpdateTime, saveData.LastUpdateTime);

                // The cloud save waits for any running save to finish. If the callback's second
                // argument is false and popups are allowed, the sync popup is shown.
                if (triggerCloudSave && !parent.DataManager.SaveInProgress) {
                    parent.DataManager.SaveToCloud((local, remote) => {
                        if (!remote && parent.IsReadyForInfoPopups) {
                            parent.ShowInfoPopup(InfoTypes.CLOUD_SYNC_REQUIRED, "NegativeTimeStep");
                        }
                    });
                    triggerCloudSave = false;
                }
            }

        }

        /// <summary>
        /// Filled once in Awake. TransitionTo throws for any state missing here.
        /// </summary>
        Dictionary<GameLoadingState, StateImpl> states = new Dictionary<GameLoadingState, StateImpl>();
        StateImpl CurrentState;

        public void Awake() {
            base.Awake();

            states.Add(GameLoadingState.CHECK_DEPENDENCIES,   new CheckDependenciesState(this));
            states.Add(GameLoadingState.INIT_SCENE,           new InitSceneState(this));
            states.Add(GameLoadingState.WAIT_FOR_LOAD,        new WaitForLoadGameState(this));
            states.Add(GameLoadingState.SYNC_IDENTITY,        new SyncIdentityGameState(this));
            states.Add(GameLoadingState.SETUP_GAME,           new SetupGameState(this));
            states.Add(GameLoadingState.INIT_VIEW,            new InitViewState(this));
            states.Add(GameLoadingState.PRIVACY,              new PrivacyState(this));
            states.Add(GameLoadingState.RUNNING,              new RunningState(this));

            // The loading context exists before Start, so every loading state can update it.
            this.LoadingContext = new LoadingContext(this);
            Tracking.AddTrackingProvider(new Firebase());
            Tracking.AddTrackingProvider(new Answers());
            Tracking.AddTrackingProvider(new Facebook());

        }

        /// <summary>
        /// Called from CheckDependenciesState.LeaveState. It reuses manager components already on
        /// the GameObject before adding new ones.
        /// </summary>
        public void AfterDependenciesReady() {
            Constants.Instance.RefreshRemoteConfig();
            UnbiasedTime.Instance.Initialize();
            PlatformManager = GetComponent<PlatformManager>();
            if (PlatformManager == null)
                PlatformManager = gameObject.AddComponent<PlatformManager>();
            DataManager = GetComponent<DataManager>();
            if (DataManager == null)
                DataManager = gameObject.AddComponent<DataManager>();
        }

        public void Start() {
          	// The state table is filled by now, because Unity runs Awake before Start.
          	TransitionTo(GameLoadingState.CHECK_DEPENDENCIES);
        }

        bool showSyncRequired = false;
        bool userSwitchInProgress = false;

        float timeToNextTenCentTracking = 1;

        public void Update() {
            float dt = Time.deltaTime;
            CurrentState.Update(dt);

            // The popup shows only when sync is required, popups are allowed, the game is RUNNING
            // and the unbiased clock has failed. Once the sync requirement clears, the popup is
            // hidden regardless of the other conditions.
            if (showSyncRequired) {
                if (!DataManager.SyncRequired) {
                    showSyncRequired = false;
                    ShowInfoPopup(InfoTypes.HIDE_INFO);
                }
            } else if (DataManager != null && DataManager.SyncRequired && IsReadyForInfoPopups && IsReadyForSave && UnbiasedTime.Instance.failed) {
                ShowInfoPopup(InfoTypes.CLOUD_SYNC_REQUIRED);
                showSyncRequired = true;
            }
            // DataManager exists only after the dependency check, hence the null checks.
            if (DataManager != null) {
                DataManager.ReadyForSave = IsReadyForSave;
            }

            // The first send happens after 1 second, then every 0.5 seconds.
            timeToNextTenCentTracking -= dt;
            if (timeToNextTenCentTracking < 0) {
                Tracking.SendNextTenCentRevenue ();
                timeToNextTenCentTracking = 0.5f;
            }
        }

        /// <summary>
        /// The new state becomes current and LoadingState is set before EnterState runs. This lets
        /// a transition started from inside EnterState, as in PrivacyState, replace it cleanly.
        /// </summary>
        public void TransitionTo(GameLoadingState state) {
            StateImpl next = states[state];
            if (CurrentState != null) {
                CurrentState.LeaveState();
            }
            CurrentState = next;
            LoadingState = state;
            next.EnterState();
        }

        public void LoadGameFromStorage() {
            var parsed = DataManager.CurrentData.Savedata as CoreData<GameData>;
            var gameData = parsed.Wrapper.Game;
            var currentVersion = Constants.Instance.GetFullVersion();
            // InitFromSave gets the version the save was written with, or the running version when
            // none was stored. The save is then stamped with the running version.
            Game.InitFromSave(gameData, parsed.Version ?? currentVersion);
            parsed.Version = currentVersion;
        }

        public override SerializedSaveType DeserializeJson(string saveAsJsonString) {
            // Returns the wrapper type, matching the cast in OnGameReplacedWithServerBackup.
            return JsonConvert.DeserializeObject<CoreData<GameData>.GameWrapper>(saveAsJsonString);
		    }

        public override void OnGameReplacedWithServerBackup(MetaData meta, SerializedSaveType gameFromServer) {
            // The wrapper and meta are swapped in before SETUP_GAME is entered, because its
            // EnterState reads the save at once.
            var game = gameFromServer as CoreData<GameData>.GameWrapper;
            var parsed = DataManager.CurrentData.Savedata as CoreData<GameData>;
            parsed.Wrapper = game;
            parsed.Meta = meta;
            Debug.LogWarning("Game replaced with server backup, reloading! " + LocaHelper.AsTimeString((float)game.LastUpdateTime) + ", " + LocaHelper.AsTimeString((float)UnbiasedTime.Instance.timeInSeconds));
            OnInitGameModel();
            TransitionTo(GameLoadingState.SETUP_GAME);
            DataManager.SyncCompleteAfterFail();
            // Ends a switch begun by SwitchUser, which releases SYNC_IDENTITY.
            userSwitchInProgress = false;
        }

        public override void CreateNewGame(){
            // Reloading restarts at WAIT_FOR_LOAD, which re-runs OnInitGameModel and LoadAll.
            DataManager.ClearData();
            TransitionTo(GameLoadingState.WAIT_FOR_LOAD);
        }

        public override void SwitchUser() {
            // Set before reloading, so SYNC_IDENTITY holds until the switch finishes.
            userSwitchInProgress = true;
            CreateNewGame();
        }

        public override void ReConfirmPrivacy() {
            PrivacyHelper.SelectPrivacyOption(null);
            TransitionTo(GameLoadingState.PRIVACY);
        }

        public override void OnAfterSocialSignIn() {
        }

        public override bool IsReadyForInfoPopups {
            // Compares enum values, so it holds for every state whose value is above that of
            // WAIT_FOR_LOAD.
            get { return LoadingState > GameLoadingState.WAIT_FOR_LOAD; }
        }

        void OnApplicationPause(bool pause) {
            // Acts only on a change, so pause and focus callbacks for the same event don't repeat
            // work. On resume while RUNNING, remote config is refreshed.
            if (IsSuspended != pause) {
                IsSuspended = pause;
                Debug.Log("OnSuspend: " + IsSuspended);
                if (GameContext != null) {
                    GameContext.OnSuspend(IsSuspended);
                }
                if (IsReadyForSave && !pause)
                    Constants.Instance.RefreshRemoteConfig();
            }
        }

        public void OnApplicationFocus(bool focus) {
          // Losing focus counts as a pause.
          OnApplicationPause(!focus);
        }

        public override bool IsReadyToRegister {
            get {
                // Registration also requires the RUNNING state.
                return base.IsReadyToRegister && CurrentState == states[GameLoadingState.RUNNING];
            }
        }
    }
}

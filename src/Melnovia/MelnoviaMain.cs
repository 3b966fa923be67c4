using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Melnovia {
    /// <summary>
    /// Melnovia main for use in a Demo Scene only.
    /// If you start from scrach, you want to use MelnoviaMain<T> for your own SaveType class
    /// And extend MelnoviaMain<YourSave> class in your own scene, instead of MelnoviaMain.
    /// This way there is no need to cast out of SerializedSaveType to YourSave all the time,
    /// because MelnoviaMain<YourSave>.Game is already of type YourSave.
    /// </summary>
    public abstract class MelnoviaMain : MonoBehaviour {
        //== Get the platform what you can easily use for app specific build and platform switch for plugins etc.
        // If you need more platforms just add the define in your project and edit here
        public static string PlatformName
        {
            get
            {
#if UNITY_STANDALONE_OSX
#if UNITY_EDITOR_OSX
        return "OSXEditor";
#else
        return "OSX";
#endif
#elif UNITY_STANDALONE_WIN
#if UNITY_EDITOR_WIN
        return "WindowsEditor";
#else
        return "Windows";
#endif
#elif UNITY_IPHONE
        return "iOS";
#elif UNITY_ANDROID
        return "Android";
#elif UNITY_WEBGL
        return "WebGL";
#else
        return "Unknown";
#endif
            }
        }

        public static MelnoviaMain Instance { get; private set; }

        public abstract bool IsReadyForInfoPopups { get; }

        /// <summary>
        ///  Not ready while in progress.
        /// </summary>
        public abstract bool UserSwitchInProgress { get; }

        /// <summary>
        /// Called when the local game has been replaced by the backup from the server.
        /// </summary>
        /// <param name="meta">Metadata of the save</param>
        /// <param name="gameFromServer">Backup validated server sided</param>
        public abstract void OnGameReplacedWithServerBackup(MetaData meta, SerializedSaveType gameFromServer);

        /// <summary>
        /// Since Game is private abstract we need a non-generic way to imply create new on a reset action inside melnovia. The actual save reset on fail has been triggered already there.
        /// </summary>
        public abstract void CreateNewGame();

        /// <summary>
        /// Switch multiple Apps between one-and-the-same user account.
        /// </summary>
        public abstract void SwitchUser();

        //== must be implemented by the game specific MelnoviaMain (see example MelnoviaDemo.cs)
        public abstract void ShowPrivacyPolicy();

        public abstract void ReConfirmPrivacy();

        public abstract void OnAfterSocialSignIn();

        //== Part of the GameInterface and must not be called by game logic
        public abstract SerializedSaveType DeserializeJson(string saveAsJsonString);

        //== properties
        public PlatformManager PlatformManager { get; protected set; }
        public DataManager DataManager { get; protected set; }

        //== Property marked virtual for easy overriding in MelnoviaDemoScene, just add custom conditions always returning false while Privacy Policy is shown.
        public virtual bool IsReadyForSave {
            get { return true; }
        }

        //== Property marked virtual for easy overriding in MelnoviaDemoScene, just add custom conditions always returning false while GDPR Consent or Privacy Policy is shown.
        public virtual bool IsReadyToRegister {
            get { return DataManager.UseCloudSave; }
        }

        //== Default implementation only logs and tracks the info, override to show a real popup.
        public virtual void ShowInfoPopup(InfoTypes infoType, params string[] args) {
            Debug.LogWarning("Info " + infoType + ": " + (args.Length > 0 ? args.Aggregate((x, y) => x + ", " + y) : "noargs"));
            if (infoType == InfoTypes.HIDE_INFO) return;
            var msg = infoType.ToString().ToLower();
            if (args.Length > 0) {
                var data = new Dictionary<string, object>();
                for (var i = 0; i < args.Length; i++) {
                    data["arg" + i] = args[i];
                }
                Tracking.TrackEvent(msg, data);
            } else {
                Tracking.TrackEvent(msg);
            }

        }

        public void Awake() {
            Instance = this;
            //Register the iOS LogToiOS method as a callback for the LogMessageReceived event
            Application.logMessageReceived += LogToiOS;
        }

        /// Receives all Unity log messages, currently without any output.
        public static void LogToiOS(string logString, string stackTrace, LogType type) {
        }
    }
}

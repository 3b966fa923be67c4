/*
 * Backs the options screen with bindable properties for language, privacy policy text, sign-in
 * state, sound and music, and the app version. The constructor fills these from save data, remote
 * constants and the platform manager when the parent model has save data. Update then keeps them
 * current each frame: it polls the auth providers, rebuilds the policy text after a language
 * change, and re-reads the privacy opt-in. The public handlers open and close popups, launch
 * support or web pages, start a cloud save and toggle sound and music. Those toggles write
 * straight through to the save data and to tracking user properties.
 */
using System;

using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket {
    public class OptionsContext : UpdatedContext {
        /// <summary>
        /// Keys handed in this order to PrivacyHelper.BuildPrivacyString. initPrivacy and Update
        /// both pass this same array with the same 35, so an edit here changes both builds.
        /// </summary>
        private static string[] PRIVACY_PARTS = {
            "PrivacyPreamble",
            "PrivacyGeneral",
            "PrivacySensitivity",
            "PrivacySecurity",
            "PrivacyRisk",
            "PrivacyChanges",
            "PrivacyDataTypes",
            "PrivacyGameDatabase",
            "PrivacyIAP",
            "PrivacyGameServerLogs",
            "PrivacyAdId",
            "PrivacyAuthTokens",
            "PrivacyIP",
            "PrivacyAndroidId",
            "PrivacyInstanceId",
            "PrivacyUsageData",
            "PrivacySupport",
            "PrivacyServices",
            "AmazonAWS",
            "Firebase",
            "FabricCrashlytics",
            "GoogleAnalytics",
            "Facebook",
            "UnityAnalytics",
            "Tenjin",
            "IronSource",
            "GoogleAdMob",
            "GoogleAdMobProviders",
            "FacebookAudienceNetwork",
            "AppLovin",
            "AdColony",
            "PrivacyRights",
            "PrivacyAccessRight",
            "PrivacyErasureRight",
            "PrivacyComplaintRight",
            "PrivacyControllerHeader",
            "PrivacyControllerText",
            "PrivacyLastUpdate"
        };

        /// <summary>
        /// Only the constructor copes with a null parent or a missing model. Update and the
        /// handlers read parentContext.Model directly, so they need a parent that has a model.
        /// </summary>
        private IdleRocketGameContext parentContext;

        private readonly Property<string> privacyPolicyProperty = new Property<string>();
        private readonly BoolProperty showPrivacyPolicyProperty = new BoolProperty(false);
        private readonly Property<Collection<AuthContext>> authProvidersProperty = new Property<Collection<AuthContext>>(new Collection<AuthContext>());
        private readonly Property<Collection<string>> availableLanguagesProperty = new Property<Collection<string>>();
        private readonly Property<string> currentLanguageProperty = new Property<string>();
        /// <summary>
        /// Index of CurrentLanguage in the localization language list, set in initLanguage. IndexOf
        /// gives -1 when the saved language is not in the list.
        /// </summary>
        private readonly IntProperty currentLanguageInAvailable = new IntProperty(0);
        private readonly BoolProperty isIOSProperty = new BoolProperty(false);
        private readonly BoolProperty isAndroidProperty = new BoolProperty(false);
        private readonly BoolProperty soundEnabledProperty = new BoolProperty(false);
        private readonly BoolProperty musicEnabledProperty = new BoolProperty(false);
        private readonly Property<string> versionStringProperty = new Property<string>();
        private readonly BoolProperty signedInProperty = new BoolProperty();
        private readonly BoolProperty optedInProperty = new BoolProperty();
        private readonly BoolProperty showFAQProperty = new BoolProperty();

        /// <summary>
        /// The save-data language the current PrivacyPolicy text was built for. Update compares
        /// against it and rebuilds on a mismatch. It stays null when the constructor found no save
        /// data.
        /// </summary>
        private string oldLanguage;

        public OptionsContext(IdleRocketGameContext parentContext) {
            this.parentContext = parentContext;
            // Set to true whatever the device. IsIOS keeps its false default unless something
            // outside this class sets it.
            IsAndroid = true;
            // Remote flag with a default of true. It decides whether OnContactSupport opens the
            // FAQ page or sends a support mail.
            ShowFAQ = Constants.Instance.GetRemoteBool("ShowFAQ", true);
            VersionString = Constants.Instance.GetString(Constants.Type.Version);

            // Without save data the language, privacy, auth and sound setup is skipped;
            // oldLanguage then stays null until Update finds save data and builds the policy.
            if (parentContext != null && parentContext.Model != null && parentContext.Model.SaveData != null) {
                initLanguage();
                initPrivacy();
                initAuthProviders();
                initSound();
            } else {
                Tracking.TrackEvent("OptionsNoSaveData");
            }
        }

        public string PrivacyPolicy {
            get { return this.privacyPolicyProperty.Value; }
            set { this.privacyPolicyProperty.Value = value; }
        }

        public bool ShowPrivacyPolicy {
            get { return this.showPrivacyPolicyProperty.Value; }
            set { this.showPrivacyPolicyProperty.Value = value; }
        }

        public Collection<AuthContext> AuthProviders {
            get { return this.authProvidersProperty.Value; }
            set { this.authProvidersProperty.Value = value; }
        }

        public Collection<string> AvailableLanguages {
            get { return this.availableLanguagesProperty.Value; }
            set { this.availableLanguagesProperty.Value = value; }
        }

        public string CurrentLanguage {
            get { return this.currentLanguageProperty.Value; }
            set { this.currentLanguageProperty.Value = value; }
        }

        public int CurrentLanguageInAvailable {
            get { return this.currentLanguageInAvailable.Value; }
            set { this.currentLanguageInAvailable.Value = value; }
        }

        public bool IsIOS {
            get { return this.isIOSProperty.Value; }
            set { this.isIOSProperty.Value = value; }
        }

        public bool IsAndroid {
            get { return this.isAndroidProperty.Value; }
            set { this.isAndroidProperty.Value = value; }
        }

        public bool SoundEnabled {
            get { return this.soundEnabledProperty.Value; }
            set { this.soundEnabledProperty.Value = value; }
        }

        public bool MusicEnabled {
            get { return this.musicEnabledProperty.Value; }
            set { this.musicEnabledProperty.Value = value; }
        }

        public string VersionString {
            get { return this.versionStringProperty.Value; }
            set { this.versionStringProperty.Value = value; }
        }

		public bool SignedIn {
			get { return this.signedInProperty.Value; }
			set { this.signedInProperty.Value = value; }
		}

        public bool OptedIn {
			get { return this.optedInProperty.Value; }
			set { this.optedInProperty.Value = value; }
		}

        public bool ShowFAQ {
            get { return this.showFAQProperty.Value; }
			set { this.showFAQProperty.Value = value; }
		}

        private void initLanguage() {
            this.oldLanguage = this.parentContext.Model.SaveData.Language;
            this.AvailableLanguages = new Collection<string>(Lean.LeanLocalization.Instance.Languages);
            this.CurrentLanguage = this.parentContext.Model.SaveData.Language;
            // Looks the language up in the localization list itself, not in the copied
            // AvailableLanguages collection. Both hold the same entries at this point.
            this.CurrentLanguageInAvailable = Lean.LeanLocalization.Instance.Languages.IndexOf(this.CurrentLanguage);
        }

        private void initPrivacy() {
            this.PrivacyPolicy = PrivacyHelper.BuildPrivacyString(PRIVACY_PARTS, 35);
        }

        /// <summary>
        /// Adds one AuthContext per existing auth method, in the platform manager's order, to the
        /// collection created empty by the field initializer. Only the constructor calls this, so
        /// providers are not added twice.
        /// </summary>
        private void initAuthProviders() {
            for (int i = 0; i < MelnoviaMain.Instance.PlatformManager.ExistingAuthMethods.Count; i++) {
                this.AuthProviders.Add(new AuthContext(MelnoviaMain.Instance.PlatformManager.ExistingAuthMethods[i]));
            }
        }

        /// <summary>
        /// Copies the saved flags into the bound properties and reports them as user properties.
        /// bool.ToString gives "True" or "False".
        /// </summary>
        private void initSound() {
            this.MusicEnabled = this.parentContext.Model.SaveData.MusicEnabled;
            this.SoundEnabled = this.parentContext.Model.SaveData.SoundEnabled;

            Tracking.SetUserProperty("Music", this.MusicEnabled.ToString());
            Tracking.SetUserProperty("Sound", this.SoundEnabled.ToString());
        }

        public override void Update(float elapsed) {
            // Each provider gets its own Update before the sign-in check below, so SignedIn
            // reflects this frame's provider state.
            for (int i = 0; i < this.AuthProviders.Count; i++) {
                AuthContext auth = this.AuthProviders[i];
                auth.Update();
            }
            // Reset and recomputed every frame: true if at least one provider reports SignedIn,
            // false when there are none.
            this.SignedIn = false;
            for (int i = 0; i < this.AuthProviders.Count; i++) {
                AuthContext auth = this.AuthProviders[i];
                if (auth.SignedIn) {
                    this.SignedIn = true;
                }
            }
            // string.Equals treats two nulls as equal. When save data appears after construction
            // with a non-null language, this builds the policy for the first time and records that
            // language.
            if (this.parentContext.Model.SaveData != null && !string.Equals(this.oldLanguage, this.parentContext.Model.SaveData.Language)) {
                this.PrivacyPolicy = PrivacyHelper.BuildPrivacyString(PRIVACY_PARTS, 35);
                this.oldLanguage = this.parentContext.Model.SaveData.Language;
            }

            // Recomputed every frame from the stored privacy option, so a change made through
            // OpenAdvertisementSettings shows on a later Update.
            this.OptedIn = PrivacyHelper.GetPrivacyOption().Contains("Tailored");
        }

        /// <summary>
        /// Pairs with OnClosePrivacyPolicy: one sets the flag and opens the parent popup, the other
        /// clears it and closes it.
        /// </summary>
        public void OnPrivacyPolicy() {
            this.ShowPrivacyPolicy = true;
            this.parentContext.OpenPopup();
        }

        public void OnClosePrivacyPolicy() {
            this.ShowPrivacyPolicy = false;
            this.parentContext.ClosePopup();
        }

        public void OnPrivacyWeb() {
            UnityEngine.Application.OpenURL("http://game.example/privacy.html");
        }

        public void OnContactSupport() {
            if (this.ShowFAQ) {
                string siteURL = "http://game.example/faq/";
                // FAQ pages exist only for languages named in the remote FAQLanguages string. The
                // rest fall back to English.
                string faqLanguage = this.parentContext.Model.SaveData.Language;
                string faqLanguages = Constants.Instance.GetRemoteString("FAQLanguages") ?? string.Empty;
                // A plain substring test. With FAQLanguages "English,German", a saved language of
                // "German" passes and keeps its own page. A language missing from the string, or a
                // missing remote value (treated as empty), becomes "English".
                if (!faqLanguages.Contains(faqLanguage)) {
                    faqLanguage = "English";
                }

                string preparedMessage = PrivacyHelper.constructDeviceInfo(Lean.LeanLocalization.GetTranslationText("SupportMailBody"));
                // The page name is the lower-cased language plus ".html", so "German" gives
                // german.html. The device-info text built from the localized mail body is appended
                // after fromApp=.
                UnityEngine.Application.OpenURL(siteURL + faqLanguage.ToLower() + ".html?fromApp=" + preparedMessage);
            } else {
                // Without the FAQ, the same localized body goes out by mail through PrivacyHelper,
                // with an empty first argument.
                PrivacyHelper.SendEmailToSupport(String.Empty, Lean.LeanLocalization.GetTranslationText("SupportMailBody"));
            }
        }

        public void RestorePurchases() {
            MelnoviaMain.Instance.PlatformManager.RestorePurchases();
        }

        public void OpenAdvertisementSettings() {
            // Sets PrivacySettingChanged on the model after asking the platform to re-confirm
            // privacy. OptedIn picks up any new option through Update.
            MelnoviaMain.Instance.ReConfirmPrivacy();
            this.parentContext.Model.PrivacySettingChanged = true;
        }

        public void ToggleLoadingscreen() {
            // A pure flip with no counter, so callers must call it in pairs to leave the loading
            // screen as it was.
            this.parentContext.IsLoading = !this.parentContext.IsLoading;
        }

        public void CloudSave() {
            // Turns the loading screen on before the save starts. The callback turns it off again
            // after publishing the result.
            ToggleLoadingscreen();
            MelnoviaMain.Instance.DataManager.SaveToCloud((localSaved, remoteSaved) => {
                UnityEngine.Debug.Log("Local Saved: " + localSaved + " - Cloud Saved: " + remoteSaved);
                this.parentContext.CloudSaveResultDisplayed = true;
                this.parentContext.OpenPopup();
                // The result context takes the cloud flag first and the local flag second, the
                // reverse of the callback's parameter order.
                this.parentContext.CloudSaveResult = new CloudSaveResultContext(remoteSaved, localSaved, this.parentContext);
                ToggleLoadingscreen();
            });
        }

        public void ToggleSound() {
            // Flips the bound flag first, then stores the new value in save data and reports it,
            // the same order ToggleMusic uses.
            SoundEnabled = !SoundEnabled;
            this.parentContext.Model.SaveData.SoundEnabled = SoundEnabled;

            Tracking.SetUserProperty("Sound", this.SoundEnabled.ToString());
        }

        public void ToggleMusic() {
            MusicEnabled = !MusicEnabled;
            this.parentContext.Model.SaveData.MusicEnabled = MusicEnabled;

            Tracking.SetUserProperty("Music", this.MusicEnabled.ToString());
        }

        // Testing purpose only!
        public void TestSignInOut() {
            // Outside the editor, toggles only the first provider: it signs out when that provider
            // is signed in and signs in otherwise.
            if (!UnityEngine.Application.isEditor) {
                if (this.AuthProviders.Count > 0) {
                    if (this.AuthProviders[0].SignedIn) {
                        this.AuthProviders[0].OnSignOut();
                    } else {
                        this.AuthProviders[0].OnSignIn();
                    }
                }
            }
            // Sets ShowOptions to false and then to true in sequence, so it always ends true.
            this.parentContext.ShowOptions = false;
            this.parentContext.ShowOptions = true;
        }
    }
}

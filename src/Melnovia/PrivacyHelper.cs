/*
 * Tracks the player's privacy choice, held as data-manager transactions carrying a "Privacy"
 * property and cached in PlayerPrefs, and builds support texts. Reading prefers the cache, else
 * the first owned privacy transaction; selecting executes the chosen one and the held counts of
 * the others. Support helpers join a body with device details into a URL-escaped mailto link.
 */
using UnityEngine;
using System;
using Lean;

namespace Melnovia
{
    public class PrivacyHelper
    {
        public PrivacyHelper()
        {
        }

        const string PRIVACY_OPTION_KEY = "PrivacyOption";
        /// <summary>
        /// Null while data is unloaded or nothing is owned, and "default" when no privacy
        /// transactions exist, are not cached, so later calls try again; an owned option is cached
        /// and wins from then on.
        /// </summary>
        public static string GetPrivacyOption()
        {
            if (PlayerPrefs.HasKey(PRIVACY_OPTION_KEY))
            {
                return PlayerPrefs.GetString(PRIVACY_OPTION_KEY);
            }
            if (MelnoviaMain.Instance == null || MelnoviaMain.Instance.DataManager == null || !MelnoviaMain.Instance.DataManager.DataLoaded)
            {
                return null;
            }

            TransactionDefinition[] defs = MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithProperty("Privacy");
            if (defs.Length == 0)
            {
                return "default";
            }
            for (int i = 0; i < defs.Length; i++)
            {
                TransactionDefinition def = defs [i];
                int amount = MelnoviaMain.Instance.DataManager.GetItemAmount(def.TransactionId);
                if (amount > 0)
                {
                    string result = def.Properties ["Privacy"];
                    PlayerPrefs.SetString(PRIVACY_OPTION_KEY, result);
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// The chosen transaction is executed only if not held, and its option is cached; every
        /// other privacy transaction held is executed with its full count, even when the id matches
        /// none.
        /// </summary>
        public static void SelectPrivacyOption(string transactionId)
        {
            TransactionDefinition[] defs = MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithProperty("Privacy");
            foreach (TransactionDefinition def in defs)
            {
                if (def.TransactionId.Equals(transactionId))
                {
                    int amount = MelnoviaMain.Instance.DataManager.GetItemAmount(def.TransactionId);
                    if (amount == 0)
                    {
                        MelnoviaMain.Instance.DataManager.ExecuteTransaction(def.TransactionId, true);
                    }
                    string result = def.Properties["Privacy"];
                    PlayerPrefs.SetString(PRIVACY_OPTION_KEY, result);
                    continue;
                }

                int count = MelnoviaMain.Instance.DataManager.GetItemAmount(def.TransactionId);
                if (count > 0)
                {
                    MelnoviaMain.Instance.DataManager.ExecuteTransaction(def.TransactionId, false, true, count);
                }
            }
        }

        public static string BuildPrivacyString(string[] privacyParts, int indent = 22)
        {
            bool isEditor = Application.isEditor;
            string hostText = isEditor ? LeanLocalization.GetTranslationText("PrivacyOpenProcessorPolicy", true) : LeanLocalization.GetTranslationText("PrivacyRedirectToWebVersion", true);
            string privacyText = string.Empty;
            for (int i = 0; i < privacyParts.Length; i++)
            {
                string baseKey = privacyParts [i];
                string title = LeanLocalization.GetTranslationText(baseKey, false) ?? baseKey;
                string description = LeanLocalization.GetTranslationText(baseKey + "Description", false);
                string built = title;
                if (!string.IsNullOrEmpty(description))
                {
                    string privacyPolicyLink = LeanLocalization.GetTranslationText(baseKey + "Link", false);
                    string append = built + ": <indent=" + indent + "%>" + description;
                    if (!string.IsNullOrEmpty(privacyPolicyLink))
                    {
                        if (isEditor)
                        {
                            append += " <a href=\"http://" + privacyPolicyLink + "\" target=\"_blank\">" + hostText + "</a>";
                        }
                        else
                        {
                            append += hostText;
                        }
                    }
                    append += "</indent><br>";
                    built = append;
                }
                else
                {
                    built += "<br>";
                }
                privacyText += built + "<br>";
            }
            if (!isEditor)
            {
                privacyText += LeanLocalization.GetTranslationText("PrivacyWebLinkHeader", true) + "<br>";
            }

            return privacyText;
        }

        public static string constructDeviceInfo(string bodyText)
        {
            // 'p' when the "RLM" item is held, 'f' otherwise, appended to the version.
            int player = MelnoviaMain.Instance.DataManager.ContainsTransactionDefinition("RLM") ? MelnoviaMain.Instance.DataManager.GetItemAmount("RLM") : 0;
            string playerCode = player != 0 ? "p" : "f";
            // <br> becomes a newline because the text goes into a plain mail body.
            bodyText = bodyText.Replace("<br>", "\n");
            string dividerString = "\n------------------------------------------------\n";
            string postInfo = dividerString;
            postInfo += "AppVer: " + Constants.Instance.GetString(Constants.Type.GamePrefix) + Constants.Instance.GetFullVersion() + playerCode + "\n";
            postInfo += "UserId: " + MelnoviaMain.Instance.PlatformManager.UserId + "\n";
            postInfo += "IdentId: " + MelnoviaMain.Instance.PlatformManager.SocialId + "\n";
            postInfo += "Screen: " + Screen.width + "x" + Screen.height + ", dpi " + Screen.dpi + ", scaling " + DpCanvasScaler.CurrentScaleFactor + ", safeArea " + Screen.safeArea + "\n";
            postInfo += "Lang: " + LocaHelper.Get2LetterISOCodeFromSystemLanguage() + "\n";
            postInfo += "System: " + UnityEngine.SystemInfo.operatingSystem + "\n";
            postInfo += "Device: " + UnityEngine.SystemInfo.deviceModel + "\n";

            return escapeURL(bodyText + postInfo);
        }

        public static void SendEmailToSupport(string subjectText, string bodyText, string email = null)
        {
            string body = constructDeviceInfo(bodyText);
            if (email == null)
            {
                email = Constants.Instance.GetString(Constants.Type.SupportMail) ?? "support@gamestudio.example";
            }
            string subject = escapeURL(subjectText);
            // Body and subject are escaped; the address is inserted as is.
            Application.OpenURL("mailto:" + email + "?body=" + body + "&subject=" + subject);
        }
            
        public static void OpenStorePage()
        {
            string appLink = string.Empty;

            appLink = "market://details?id=" + Application.identifier;
            Debug.Log("Open URL " + appLink);
            Application.OpenURL(appLink);
        }

        private static string escapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }
    }
}

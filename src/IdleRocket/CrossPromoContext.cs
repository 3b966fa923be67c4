/*
 * Decides, once per frame while the offer is not yet showing, whether a cross-promotion offer
 * should appear, and drives its popup. Availability depends on remote settings, a transaction
 * definition named remotely, the player's amount of that item and whether the promo key was
 * already consumed. Opening the popup only flags it and notifies the game context. Cancelling or
 * following the link both consume the promo, hide everything and close the popup through the same
 * helper. Each step is tracked as an event named after the promo key.
 */
using Slash.Unity.DataBind.Core.Data;
using System;

namespace IdleRocket
{
    public class CrossPromoContext : Melnovia.UpdatedContext
    {
        private IdleRocketGame game;
        private IdleRocketGameContext parentContext;
        private readonly BoolProperty crossPromoAvailableProperty = new BoolProperty();
        private readonly BoolProperty showCrossPromoPopupProperty = new BoolProperty();
        private readonly Property<string> gameHeaderProperty = new Property<string>();
        private readonly Property<string> gameButtonTextProperty = new Property<string>();
        private readonly Property<string> gameDescriptionProperty = new Property<string>();

        /// <summary>
        /// Used both as the promo key for the data manager and as the prefix of every tracking
        /// event name.
        /// </summary>
        private string promotedGame = "CIC";

        public CrossPromoContext(IdleRocketGame game, IdleRocketGameContext parentContext)
        {
            this.game = game;
            this.parentContext = parentContext;

            GameHeader = Lean.LeanLocalization.GetTranslationText("CICCrossPromoHeader");

            // The button format takes the game name as its only argument. The description format
            // takes the name first and the short description second.
            string formatForGameButtonText = Lean.LeanLocalization.GetTranslationText("CrossPromoPlayButtonFormat");
            string formatForGameDescription = Lean.LeanLocalization.GetTranslationText("CrossPromoGameDescription");

            string gameName = Lean.LeanLocalization.GetTranslationText("CICName");
            string gameDescription = Lean.LeanLocalization.GetTranslationText("CICShortDescription");

            GameButtonText = string.Format(formatForGameButtonText, gameName);
            GameDescription = string.Format(formatForGameDescription, gameName, gameDescription);
        }

        public bool CrossPromoAvailable
        {
            get { return this.crossPromoAvailableProperty.Value; }
            set { this.crossPromoAvailableProperty.Value = value; }
        }

        public bool ShowCrossPromoPopup
        {
            get { return this.showCrossPromoPopupProperty.Value; }
            set { this.showCrossPromoPopupProperty.Value = value; }
        }

        public string GameHeader
        {
            get { return this.gameHeaderProperty.Value; }
            set { this.gameHeaderProperty.Value = value; }
        }

        public string GameButtonText
        {
            get { return this.gameButtonTextProperty.Value; }
            set { this.gameButtonTextProperty.Value = value;}
        }
        public string GameDescription
        {
            get { return this.gameDescriptionProperty.Value; }
            set { this.gameDescriptionProperty.Value = value; }
        }

        public override void Update(float elapsed)
        {
            // Once the offer becomes available the checks stop, so the visibility event is tracked
            // once per change from hidden to shown. They resume after consumeAndClosePromo clears
            // the flag.
            if (!CrossPromoAvailable)
            {
                string transactionDefinitionName;
                transactionDefinitionName = Melnovia.Constants.Instance.GetRemoteString("CrossPromoUnlockTransaction");

                // A missing transaction name becomes empty, so the lookup below still gets a
                // non-null argument.
                if (transactionDefinitionName == null) transactionDefinitionName = string.Empty;

                // A missing "ShowCrossPromo" value becomes empty and hides the promo; "All" shows the promo to
                // everyone, and "WillChurn" shows it only when that remote flag is set.
                string crossPromoPopupActive = Melnovia.Constants.Instance.GetRemoteString("ShowCrossPromo");
                if (crossPromoPopupActive == null) crossPromoPopupActive = string.Empty;

                // All four conditions must hold: the remote audience setting matches, the
                // transaction definition exists, the player holds zero or fewer of that item, and
                // the promo key was not already consumed.
                CrossPromoAvailable = (crossPromoPopupActive.Equals("All") || (crossPromoPopupActive.Equals("WillChurn") && Melnovia.Constants.Instance.GetRemoteBool("WillChurn"))) &&
                                        Melnovia.MelnoviaMain.Instance.DataManager.ContainsTransactionDefinition(transactionDefinitionName) &&
                                        Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount(transactionDefinitionName, 0, 0) <= 0 &&
                                        !Melnovia.MelnoviaMain.Instance.DataManager.HadPromo(promotedGame);

                if(CrossPromoAvailable) Melnovia.Tracking.TrackEvent(promotedGame + "CrossPromoVisible");
            }
        }

        public void OnOpenPopup()
        {
            ShowCrossPromoPopup = true;
            Melnovia.Tracking.TrackEvent(promotedGame + "CrossPromoOpened");
            parentContext.OpenPopup();
        }

        /// <summary>
        /// Consuming the promo before clearing the flags means the next Update re-evaluates with
        /// HadPromo reflecting this consumption, as far as the data manager records it.
        /// </summary>
        private void consumeAndClosePromo()
        {
            Melnovia.MelnoviaMain.Instance.DataManager.ConsumePromo(promotedGame, true);
            CrossPromoAvailable = ShowCrossPromoPopup = false;
            parentContext.ClosePopup();
        }

        public void OnCancelPromo()
        {
            Melnovia.Tracking.TrackEvent(promotedGame + "CrossPromoCancelled");
            consumeAndClosePromo();
        }

        public void OnOpenLink()
        {
            Melnovia.Tracking.TrackEvent(promotedGame + "CrossPromoClicked");
            // The promo is consumed and the popup closed before the external page is opened.
            consumeAndClosePromo();
            UnityEngine.Application.OpenURL("https://promo.example/iscpromo?test=1");
        }
    }
}

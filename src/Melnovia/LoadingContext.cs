using Slash.Unity.DataBind.Core.Data;

namespace Melnovia
{
    /// <summary>
    /// The loading screen's context (MelnoviaMain's LoadingContextHolder): the current state, the
    /// progress through the states and, in the PRIVACY state, the consent the player gives.
    /// </summary>
    public class LoadingContext : UpdatedContext
    {
        private readonly LoadingModel model;

        private readonly Property<string> stateProperty = new Property<string>();
        private readonly FloatProperty progressProperty = new FloatProperty();
        private readonly BoolProperty isLoadingProperty = new BoolProperty(true);
        private readonly BoolProperty showPrivacyProperty = new BoolProperty();

        public LoadingContext(LoadingModel model)
        {
            this.model = model;
        }

        public string State
        {
            get { return stateProperty.Value; }
            set { stateProperty.Value = value; }
        }

        /// <summary>
        /// 0 at CHECK_DEPENDENCIES, 1 at RUNNING.
        /// </summary>
        public float Progress
        {
            get { return progressProperty.Value; }
            set { progressProperty.Value = value; }
        }

        public bool IsLoading
        {
            get { return isLoadingProperty.Value; }
            set { isLoadingProperty.Value = value; }
        }

        /// <summary>
        /// True while the PRIVACY state waits for consent.
        /// </summary>
        public bool ShowPrivacy
        {
            get { return showPrivacyProperty.Value; }
            set { showPrivacyProperty.Value = value; }
        }

        public override bool Initialized
        {
            get { return true; }
        }

        public override void Update(float elapsed)
        {
            GameLoadingState state = model.LoadingState;
            State = state.ToString();
            Progress = (float)state / (float)GameLoadingState.RUNNING;
            IsLoading = state != GameLoadingState.RUNNING;
            ShowPrivacy = state == GameLoadingState.PRIVACY;
        }

        /// <summary>
        /// The player's consent: makes the privacy transaction transactionId the owned one, which
        /// lets the PRIVACY state pass.
        /// </summary>
        public void SelectPrivacyOption(string transactionId)
        {
            PrivacyHelper.SelectPrivacyOption(transactionId);
        }
    }
}

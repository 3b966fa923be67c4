/*
 * Two popup contexts share the same text handling. The text argument is looked up as a
 * localization key, the raw text is used when the lookup returns null, and the result is formatted
 * with args. GenericConfirmPopupContext also holds a callback that gets true on confirm and false
 * on abort, then asks the parent to close the popup. GenericPopupContext only displays. Replace
 * lets one popup instance be reused with new content.
 */
using Slash.Unity.DataBind.Core.Data;
using Melnovia;
using UnityEngine;

namespace IdleRocket
{
    public class GenericConfirmPopupContext : UpdatedContext
    {
        /// <summary>
        /// Optional; when it is null, confirming or aborting just closes the popup.
        /// </summary>
        public ConfirmCallback OnClosePopup;

        public delegate void ConfirmCallback(bool confirmed);

        private readonly Property<string> titleProperty = new Property<string>();
        private readonly Property<string> textProperty = new Property<string>();

        private IdleRocketGameContext parentContext;

        public GenericConfirmPopupContext(IdleRocketGameContext parentContext, string title, string text, ConfirmCallback onClosePopup = null, params object[] args)
        {
            this.parentContext = parentContext;
            Title = title;
            OnClosePopup = onClosePopup;
            // Example: text "Cost {0}" with no translation and args 5 yields "Cost 5". The title
            // is shown as given, without any lookup.
            Text = string.Format(global::Lean.LeanLocalization.GetTranslationText(text) ?? text, args);
        }

        public string Title
        {
            get { return titleProperty.Value; }
            set { titleProperty.Value = value; }
        }

        public string Text
        {
            get { return textProperty.Value; }
            set { textProperty.Value = value; }
        }

        public void Replace(string title, string text, ConfirmCallback onClosePopup = null, params object[] args)
        {

            Title = title;
            // The callback is replaced too, so calling Replace without one drops any callback set
            // earlier.
            OnClosePopup = onClosePopup;
            Text = string.Format(Lean.LeanLocalization.GetTranslationText(text) ?? text, args);
        }

        public void OnConfirm()
        {
            if (OnClosePopup != null)
            {
                OnClosePopup(true);
            }
            parentContext.CloseGenericConfirmPopup();
        }

        /// <summary>
        /// Differs from OnConfirm only in passing false to the callback.
        /// </summary>
        public void OnAbort()
        {
            if (OnClosePopup != null)
            {
                OnClosePopup(false);
            }
            parentContext.CloseGenericConfirmPopup();
        }

        public override void Update(float elapsed)
        {
            
        }
    }

    public class GenericPopupContext : UpdatedContext
    {
        private readonly Property<string> titleProperty = new Property<string>();
        private readonly Property<string> textProperty = new Property<string>();

        private IdleRocketGameContext parentContext;

        public GenericPopupContext(IdleRocketGameContext parentContext, string title, string text, params object[] args)
        {
            this.parentContext = parentContext;
            Title = title;
            // Same lookup and formatting as the confirm popup, but with no callback and no close
            // method in this class.
            Text = string.Format(Lean.LeanLocalization.GetTranslationText(text) ?? text, args);
        }

        public string Title
        {
            get { return titleProperty.Value; }
            set { titleProperty.Value = value; }
        }

        public string Text
        {
            get { return textProperty.Value; }
            set { textProperty.Value = value; }
        }

        public void Replace(string title, string text, params object[] args)
        {

            Title = title;
            Text = string.Format(Lean.LeanLocalization.GetTranslationText(text) ?? text, args);
        }

        public override void Update(float elapsed)
        {
            
        }
    }
}

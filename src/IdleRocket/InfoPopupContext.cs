/*
 * Drives an info popup whose header and text are localization keys built from an InfoTypes value.
 * The static lastHeader and lastText keep the shown content across instances, so a newly built
 * context reopens a popup that was visible when the previous one was replaced. HIDE_INFO clears
 * both the instance values and the static copies. Opening and closing are reported to the parent
 * context through OpenPopup and ClosePopup.
 */
using UnityEngine;
using Slash.Unity.DataBind.Core.Data;
using Melnovia;

namespace IdleRocket
{
	public class InfoPopupContext : UpdatedContext
	{
		/// <summary>
		/// Shared by every instance. A non-empty lastHeader marks a popup that was still open.
		/// </summary>
		private static string lastHeader = null;
		private static string lastText = null;

		private IdleRocketGameContext parentContext;
		
		public InfoPopupContext(IdleRocketGameContext parentContext)
		{
			this.parentContext = parentContext;
			// Only the header is checked. lastText is restored as it is and may be null.
			if (!string.IsNullOrEmpty(lastHeader))
			{
				this.Header = lastHeader;
				this.Text = lastText;
				this.ShowInfoPopup = true;
			}
			
		}

		private readonly Property<string> headerProperty = new Property<string>();

		public string Header
		{
			get { return this.headerProperty.Value; }
			set { this.headerProperty.Value = value; }
		}

		private readonly Property<string> textProperty = new Property<string>();

		public string Text
		{
			get { return this.textProperty.Value; }
			set { this.textProperty.Value = value; }
		}

		private readonly BoolProperty showInfoPopupProperty = new BoolProperty(false);

		public bool ShowInfoPopup
		{
			get { return this.showInfoPopupProperty.Value; }
			set { this.showInfoPopupProperty.Value = value; }
		}
		public override void Update(float elapsed)
		{
		}

		public void ShowInfo(InfoTypes infoType, params object[] args)
		{
			if (infoType == InfoTypes.HIDE_INFO)
			{
				ShowInfoPopup = false;
				// The chained assignment sets all four to null, so the next constructed instance
				// will not reopen the popup.
				Text = lastText = Header = lastHeader = null;
				parentContext.ClosePopup();
				return;
			}

			var baseString = infoType.ToString();
			var headerString = baseString + "_Header";
			var textString = baseString + "_Text";
			// For an info type X the keys are "X_Header" and "X_Text". If no translation exists,
			// the raw key itself becomes the header.
			var headerText = Lean.LeanLocalization.GetTranslationText(headerString) ?? headerString;
			this.Header = headerText;
			lastHeader = headerText;
			var formatText = Lean.LeanLocalization.GetTranslationText(textString);
			// Arguments are only formatted when a text translation exists and at least one
			// argument was given. Each string argument is looked up as a key and replaced in place
			// in the args array when it has a translation.
			if (formatText != null && args.Length > 0)
			{
				for (int i = 0; i < args.Length; i++)
				{
					var localizedText = Lean.LeanLocalization.GetTranslationText(args[i] as string);
					if (localizedText != null)
					{
						args[i] = localizedText;
					}

				}
				this.Text = string.Format(formatText, args);
			}
			else this.Text = formatText != null ? formatText : textString;
			lastText = this.Text;
			
			ShowInfoPopup = true;
			parentContext.OpenPopup();
		}

		
	}
}

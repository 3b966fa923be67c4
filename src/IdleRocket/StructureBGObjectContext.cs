/*
 * Runs a clickable background object on a structure view through bound flags. Reset and
 * StartAnimation are pulsed, set one way and then the other, so the view sees a change on each
 * call. SetImage with a non-empty image restarts the animation, and OnSwitch clears it. OnClick
 * grants a random multiple of the current per-second income, pushes a feedback value, marks the
 * object clicked and resets the animation through an AnimationSetter assigned from outside.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
	public class StructureBGObjectContext : UpdatedContext
	{
		/// <summary>
		/// Public field assigned from outside; OnClick logs an error when it is missing.
		/// </summary>
		public BGObjectAnimationSetter AnimationSetter;
		private StructureContext parentContext;
		private readonly Property<string> imageProperty = new Property<string>();
		private readonly Property<double> durationProperty = new Property<double>();
		private readonly Property<bool> resetProperty = new Property<bool>();
		private readonly Property<bool> startAnimationProperty = new Property<bool>();
		private readonly Property<bool> isClickableProperty = new Property<bool>();
		private readonly Property<bool> hasBeenClickedProperty = new Property<bool>();
		private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();
		private readonly Property<bool> animationRunningProperty = new Property<bool>();


		/// <summary>
		/// Bounds of the random factor applied to per-second income in OnClick.
		/// </summary>
		public float MinRewardMultiplier = 5;
		public float MaxRewardMultiplier = 10;

		public StructureBGObjectContext(StructureContext parentContext, string image, double duration = 0)
		{
			this.parentContext = parentContext;
			this.IsClickable = false;
			// Pulses the position reset before the duration and image are applied, so a first
			// image starts from the reset position.
			this.ResetPosition();
			SetDuration(duration);
			SetImage(image);
		}
		public string Image
		{
			get { return imageProperty.Value; }
			set { imageProperty.Value = value; }
		}

		public double Duration
		{
			get { return durationProperty.Value; }
			set { durationProperty.Value = value; }
		}

		public bool Reset
		{
			get { return resetProperty.Value; }
			set { resetProperty.Value = value; }
		}

		public bool StartAnimation
		{
			get { return startAnimationProperty.Value; }
			set { startAnimationProperty.Value = value; }
		}

		public bool IsClickable
		{
			get { return isClickableProperty.Value; }
			set { isClickableProperty.Value = value; }
		}

		public bool HasBeenClicked
		{
			get { return hasBeenClickedProperty.Value; }
			set { hasBeenClickedProperty.Value = value; }
		}

		public ItemShopItemFeedbackContext Feedback
		{
			get { return feedbackProperty.Value; }
			set { feedbackProperty.Value = value; }
		}

		public bool AnimationRunning
		{
			get { return animationRunningProperty.Value; }
			set { animationRunningProperty.Value = value; }
		}

		public void SetDuration(double duration)
		{
			this.Duration = duration;
		}


		public void SetImage(string image)
		{
			this.Image = image;
			// An empty image means nothing to show, so the animation flag stays false.
			this.StartAnimation = !this.Image.Equals(string.Empty);
			if (this.StartAnimation)
			{
				this.ResetPosition();
				this.HasBeenClicked = false;
				// Setting false and then true makes the value change even if it was already true,
				// so a new image always restarts the animation.
				this.StartAnimation = false;
				this.StartAnimation = true;			
			}
		}

		public void ResetPosition()
		{
			// A pulse: the view sees Reset go true, and the flag is left false for the next call.
			this.Reset = true;
			this.Reset = false;
		}

		public override void Update(float elapsed)
		{
		}

		public void OnSwitch()
		{
			this.Image = string.Empty;
			this.ResetPosition();
			StartAnimation = false;
		}

		public void OnClick()
		{
			var resourceId = parentContext.Model.GetResource1();
			var resourceId2 = parentContext.Model.GetResource2();
			// The reward type follows the destination's income type. Money goes into resource 1
			// and Science into resource 2; any other type pays event currency into resource 1 with
			// Money feedback.
			if (parentContext.Model.CurrentDestinationDefinition.IncomeType.Equals("Money"))
			{
				// For example, a MaxMoneyPerSecond of 200 and a roll of 7.5 add 1500.
				var reward = parentContext.Model.Game.MaxMoneyPerSecond * UnityEngine.Random.Range(MinRewardMultiplier, MaxRewardMultiplier);
				parentContext.Model.Game.SaveData.Resources[resourceId] += reward;
				this.Feedback = new ItemShopItemFeedbackContext(true, Definitions.GetResourceDefinition(resourceId).Icon, reward.ToString(), ItemFeedbackTarget.Money, true, reward);
			}
			else if (parentContext.Model.CurrentDestinationDefinition.IncomeType.Equals("Science"))
			{
				var reward = parentContext.Model.Game.MaxSciencePerSecond * UnityEngine.Random.Range(MinRewardMultiplier, MaxRewardMultiplier);
				parentContext.Model.Game.SaveData.Resources[resourceId2] += reward;
				this.Feedback = new ItemShopItemFeedbackContext(true, Definitions.GetResourceDefinition(resourceId2).Icon, reward.ToString(), ItemFeedbackTarget.Science, true, reward);
			}
			else
			{
				var reward = parentContext.Model.Game.MaxEventCurrencyPerSecond * UnityEngine.Random.Range(MinRewardMultiplier, MaxRewardMultiplier);
				parentContext.Model.Game.SaveData.Resources[resourceId] += reward;
				this.Feedback = new ItemShopItemFeedbackContext(true, Definitions.GetResourceDefinition(resourceId).Icon, reward.ToString(), ItemFeedbackTarget.Money, true, reward);
			}
				

			
			// Feedback is cleared right after it is set, so the next click sets it again from
			// null.
			this.Feedback = null;
			this.HasBeenClicked = true;
			if (AnimationSetter != null)
			{
				this.AnimationSetter.Reset();
			}
			else
			{
				Debug.LogError("No Animation Setter!");
			}
			Tracking.TrackEvent("InteractableClicked");
		}

	}
}

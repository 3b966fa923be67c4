/*
 * Shows the parts registered for the active state, plus those tagged "All", and cross-fades their
 * Image alpha with DOTween when the state changes. RegisterPart sets each part's starting
 * visibility. StateBecomesActive fades the previous state's images out and then deactivates them,
 * while fading the new state's images in. RemovePart completes and drops any fade still playing
 * for a state.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class RocketFadeEffectHandler : RocketPartEffectHandler
	{
		public float FadeDuration = 0.25f;
		protected string activeState;

		/// <summary>
		/// One sequence per state, so a later switch or removal can find, complete and kill a fade
		/// that is still playing.
		/// </summary>
		private Dictionary<string, Sequence> runningSequences = new Dictionary<string, Sequence>();

		public override void RegisterPart(RectTransform part, string state, string effectSprite = "")
		{
			base.RegisterPart(part, state);
			// Parts tagged "All" start visible; any other part starts visible only if its state is
			// already the active one.
			part.gameObject.SetActive(state.Equals("All") || state.Equals(activeState));
		}

		public override void RemovePart(RectTransform part, string state)
		{
			if (runningSequences.ContainsKey(state))
			{
				// abort old sequences
				runningSequences[state].Kill(true);
				runningSequences.Remove(state);
			}
			base.RemovePart(part, state);
		}

		public override void StateBecomesActive(string state)
		{
			if (!string.IsNullOrEmpty(activeState) && parts.ContainsKey(activeState))
			{
				if (runningSequences.ContainsKey(activeState))
				{
					// abort old sequences
					runningSequences[activeState].Kill(true);
				}

				// hide last state
				Sequence seq = DOTween.Sequence();
				for (int i = 0; i < parts[activeState].Count; i++)
				{
					Image img = parts[activeState][i].GetComponent<Image>();
					img.gameObject.SetActive(true);
					// Fades are inserted at time zero so they run together; each deactivation
					// callback is appended after them.
					seq.Insert(0, img.DOFade(0, FadeDuration));
					seq.AppendCallback(() => img.gameObject.SetActive(false));
				}

				// Copied because activeState is replaced below while this sequence is still
				// running.
				string stateToRemove = activeState;
				seq.AppendCallback(() =>
				{
					if (runningSequences.ContainsKey(activeState))
					{
						runningSequences.Remove(stateToRemove);
					}
				});
				runningSequences[activeState] = seq;
			}

			activeState = state;

			if (!string.IsNullOrEmpty(activeState) && parts.ContainsKey(activeState))
			{
				if (runningSequences.ContainsKey(activeState))
				{
					// abort old sequences
					runningSequences[activeState].Kill(true);
				}

				// show current state
				Sequence seq = DOTween.Sequence();
				for (int i = 0; i < parts[activeState].Count; i++)
				{
					Image img = parts[activeState][i].GetComponent<Image>();
					// Reactivates images that an earlier hide sequence switched off, so the
					// fade-in is visible.
					img.gameObject.SetActive(true);
					seq.Insert(0, img.DOFade(1, FadeDuration));
				}

				string stateToRemove = activeState;
				seq.AppendCallback(() =>
				{
					if (runningSequences.ContainsKey(activeState))
					{
						runningSequences.Remove(stateToRemove);
					}
				});
				runningSequences[activeState] = seq;
			}
		}
	}
}

/*
 * Loops a pulse on the parts of the active state: each image starts white at zero scale, grows to
 * MaxScale while fading out, and is then deactivated. When the sequence ends and the state is
 * unchanged, the coroutine starts again. Registering a part tagged "All" or belonging to the
 * active state restarts the pulse; other parts are deactivated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace IdleRocket
{
	public class RocketNavigationEffectHandler : RocketPartEffectHandler
	{
		public float PulseDuration = 0.25f;
		public float MaxScale = 3f; 
		protected string activeState;

		private Dictionary<string, Sequence> runningSequences = new Dictionary<string, Sequence>();

		public override void RegisterPart(RectTransform part, string state, string effectSprite = "")
		{
			base.RegisterPart(part, state);

			if (state.Equals("All") || state.Equals(activeState))
			{
				StateBecomesActive(state.Equals("All") ? activeState : state);
			}
			else
			{
				part.gameObject.SetActive(false);
			}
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

		private System.Collections.IEnumerator startPulseAnim()
		{
			// Waits one frame, then completes and replaces any sequence still running for the
			// state.
			yield return null;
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
					RectTransform rectTrans = parts[activeState][i];
					Image img = rectTrans.GetComponent<Image>();
					img.gameObject.SetActive(true);
					rectTrans.localScale = Vector3.zero;
					img.color = Color.white;
					seq.Insert(0, img.DOFade(0, PulseDuration).SetEase(Ease.OutSine));
					seq.Insert(0, rectTrans.DOScale(MaxScale, PulseDuration).SetEase(Ease.Linear));
					// With PulseDuration 0.25, the grow-and-fade runs from 0 to 0.25 s and this
					// second fade runs to 0.375 s, when the part is deactivated.
					seq.Insert(PulseDuration, img.DOFade(0, PulseDuration / 2).SetEase(Ease.Linear));
					seq.AppendCallback(() => img.gameObject.SetActive(false));
				}

				string stateToRemove = activeState;
				seq.AppendCallback(() =>
				{
					if (runningSequences.ContainsKey(activeState))
					{
						runningSequences.Remove(stateToRemove);
					}
					// Restarts only if no other state became active in the meantime, so the loop
					// stops on a switch.
					if (stateToRemove == activeState)
					{
						StartCoroutine(startPulseAnim());
					}
				});
				runningSequences[activeState] = seq;
			}
		}

		public override void StateBecomesActive(string state)
		{
			activeState = state;
			StartCoroutine(startPulseAnim());
		}
	}
}

/*
 * Shows a vertically scrolling ManeuverabilityFX texture in the child RawImage of each registered
 * part, and hides the part's own Image. State switching works as in the fade handler but fades the
 * RawImage: the previous state's images fade out and are deactivated, and the new state's images
 * fade in. runningSequences holds one sequence per state so a later switch or removal can complete
 * it. FixedUpdate scrolls every registered part and mirrors those with negative local x.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace IdleRocket
{
	public class RocketManeuverEffectHandler : RocketPartEffectHandler
	{
		public float Speed = 0.01f;
		public float FadeDuration = 0.25f;
		public Material AdditiveMaterial;
		protected string activeState;
		
		private Dictionary<string, Sequence> runningSequences = new Dictionary<string, Sequence>();

		public override void RegisterPart(RectTransform part, string state, string effectSprite = "")
		{
			base.RegisterPart(part, state);

			Image img = part.GetComponent<Image>();
			img.enabled = false;

			// Searches inactive children too, since an earlier hide may have deactivated the
			// RawImage.
			RawImage rawImg = part.GetComponentInChildren<RawImage>(true);
			rawImg.gameObject.SetActive(state.Equals("All") || state.Equals(activeState));
			Sprite sprite = Resources.Load<Sprite>("TilingBGs/ManeuverabilityFX");
			rawImg.texture = sprite.texture;
			Rect uvRect = rawImg.uvRect;
			uvRect.x = 0;
			// A random vertical start keeps the parts from scrolling in step.
			uvRect.y = Random.Range(0, 1f);
			uvRect.width = uvRect.height = 1;
			rawImg.uvRect = uvRect;

			// The part itself stays active; visibility is switched on the RawImage's object
			// instead.
			part.gameObject.SetActive(true);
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
					RawImage rawImg = parts[activeState][i].GetComponentInChildren<RawImage>(true);
					rawImg.gameObject.SetActive(true);
					seq.Insert(0, rawImg.DOFade(0, FadeDuration));
					// Runs after the zero-time fades and switches each faded image off.
					seq.AppendCallback(() => rawImg.gameObject.SetActive(false));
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
					RawImage rawImg = parts[activeState][i].GetComponentInChildren<RawImage>(true);
					rawImg.gameObject.SetActive(true);
					seq.Insert(0, rawImg.DOFade(1, FadeDuration));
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

		public void FixedUpdate()
		{
			// Covers every state's parts, so hidden ones keep scrolling too.
			foreach (KeyValuePair<string, List<RectTransform>> kvp in parts)
			{
				string part = kvp.Key;
				for (int i = 0; i < kvp.Value.Count; i++)
				{
					RectTransform rectTrans = kvp.Value[i];
					RawImage rawImg = rectTrans.GetComponentInChildren<RawImage>(true);
					Rect uvRect = rawImg.uvRect;
					// Speed 0.01 at a 50 Hz fixed step moves the texture half its height each
					// second.
					uvRect.y += Speed;
					rawImg.uvRect = uvRect;

					// Parts with negative local x are mirrored horizontally; all others are reset
					// to unit scale on every step.
					if (rectTrans.localPosition.x < 0)
					{
						rectTrans.localScale = new Vector3(-1, 1, 1);
					}
					else
					{
						rectTrans.localScale = Vector3.one;
					}
				}
			}
		}
	}
}

/*
 * Builds and animates layered tiling backgrounds driven by a bound height value. When the bound
 * sequence name changes, the current images are destroyed, that sequence's
 * BackgroundAnimationDefinitions are loaded, and a RawImage is created under Target for each one
 * on this instance's layer. Each height change sets every image's alpha from its height range,
 * hiding it at zero, and sizes and offsets its UV rect. Update adds per-frame rotation and
 * constant scrolling to active images.
 */
using System;
using System.Collections.Generic;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class RocketHeightBackgroundSetter : ComponentSingleSetter<RectTransform, double>
	{
		/// <summary>
		/// Background stays null for definitions on the other layer; the loops skip those through
		/// the IsForeground check.
		/// </summary>
		private class FadeDefinition
		{
			public BackgroundAnimationDefinition Definition;
			public RawImage Background;
		}

		public Slash.Unity.DataBind.Core.Presentation.DataBinding BackgroundSequence;
		public GameObject BackgroundPrefab;
		public bool IsForeground;

		/// <summary>
		/// Converts definition move values to UV units: Move.x 100 at height 1000 gives 100 times
		/// 1000 times 0.00001 = 1, a shift of one full texture width.
		/// </summary>
		private static double MOVE_FACTOR = 0.00001;

		private double currentHeight;
		/// <summary>
		/// Real time of the last height change, used to cap movement by MaxMove; it is not affected
		/// by time scale.
		/// </summary>
		private float lastUpdate;

		private List<FadeDefinition> FadeDefinitions = new List<FadeDefinition>();

		protected override void Awake()
		{
			base.Awake();

			AddBinding(this.BackgroundSequence);
			BackgroundSequence.ValueChanged += OnSequenceChanged;

			// Applies the sequence bound at startup instead of waiting for a change event.
			OnSequenceChanged(BackgroundSequence.Value);

			lastUpdate = Time.realtimeSinceStartup;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			BackgroundSequence.ValueChanged -= OnSequenceChanged;
			this.RemoveBinding(this.BackgroundSequence);
		}

		public void Update()
		{
			for (int i = 0; i < FadeDefinitions.Count; i++)
			{
				FadeDefinition def = FadeDefinitions[i];
				BackgroundAnimationDefinition definition = def.Definition;
				if (IsForeground != definition.IsForeground)
				{
					continue;
				}

				RawImage background = def.Background;
				if (background.gameObject.activeSelf)
				{
					if (definition.Rotation != 0)
					{
						float currentRotation = background.rectTransform.localRotation.eulerAngles.z;
						float changeRotation = definition.Rotation * Time.deltaTime;
						background.rectTransform.localRotation = Quaternion.AngleAxis(currentRotation + changeRotation, Vector3.forward);
					}

					if (definition.DefaultMove.x != 0 || definition.DefaultMove.y != 0)
					{
						Rect rect = background.uvRect;
						// DefaultMove is a constant scroll per second: DefaultMove.x 1000 moves x
						// by 0.01 UV each second.
						rect.x += (float)(definition.DefaultMove.x * Time.deltaTime * MOVE_FACTOR);
						rect.y += (float)(definition.DefaultMove.y * Time.deltaTime * MOVE_FACTOR);
						background.uvRect = rect;
					}
				}
			}
		}

		protected override void OnValueChanged(double newValue)
		{
			currentHeight = newValue;

			float currentTime = Time.realtimeSinceStartup;
			float deltaTime = currentTime - lastUpdate;
			lastUpdate = currentTime;
			for (int i = 0; i < FadeDefinitions.Count; i++)
			{
				FadeDefinition def = FadeDefinitions[i];
				BackgroundAnimationDefinition definition = def.Definition;
				if (IsForeground != definition.IsForeground)
				{
					continue;
				}

				double startHeight = definition.StartHeight;
				double endHeight = definition.EndHeight;
				float startAlpha = definition.StartAlpha;
				float endAlpha = definition.EndAlpha;
				if (definition.YoyoAlpha)
				{
					// Yoyo splits the range at its midpoint: with heights 0 to 1000 and alphas 0
					// to 1, alpha rises to 1 by 500 and falls back to 0 by 1000.
					double middleHeight = startHeight + (endHeight - startHeight)/2;
					if (currentHeight > middleHeight)
					{
						startHeight = middleHeight;
						startAlpha = definition.EndAlpha;
						endAlpha = definition.StartAlpha;
					}
					else
					{
						endHeight = middleHeight;
					}
				}

				float alpha = startAlpha;
				// At or below startHeight, alpha stays startAlpha, and above endHeight it is
				// endAlpha; in between it is linear, so heights 100 to 300 with alphas 0 to 1 give
				// 0.75 at 250.
				if (currentHeight > endHeight)
				{
					alpha = endAlpha;
				}
				else if (currentHeight > startHeight)
				{
					float currentPos = (float)((currentHeight - startHeight) / (endHeight - startHeight));

					alpha = startAlpha + currentPos * (endAlpha - startAlpha);
				}

				RawImage background = def.Background;
				// An alpha of zero or less deactivates the image, which also stops Update from
				// rotating or scrolling it.
				if (alpha > 0)
				{
					background.gameObject.SetActive(true);
					Color col = def.Definition.Color;
					background.color = new Color(col.r, col.g, col.b, alpha);
				
					Rect rect = background.uvRect;
					// Scale.y 2 gives a UV height of 0.5, so half the texture fills the image and
					// appears twice as tall.
					rect.height = 1f/definition.Scale.y;
				
					float widthFactor = (float)(background.texture.width)/(float)(background.texture.height);
					float displayFactor = background.rectTransform.rect.width/background.rectTransform.rect.height;
					// Matches the image's aspect to the texture's: a 512 by 256 texture in an 800
					// by 400 image with Scale.x 1 gets width 1, and in a 400 by 400 image it gets
					// width 0.5.
					rect.width = (displayFactor/widthFactor)/definition.Scale.x;
				
					if (definition.Move.x != 0)
					{
						// The offset follows height; with MaxMove set, each change moves at most
						// deltaTime times MaxMove.x times MOVE_FACTOR in the positive direction,
						// while Math.Min lets a smaller target be reached at once.
						float targetX = (float)(definition.Move.x * currentHeight * MOVE_FACTOR);
						if (definition.MaxMove.x != 0)
						{
							rect.x = rect.x +(float)(Math.Min(targetX - rect.x, (deltaTime * definition.MaxMove.x * MOVE_FACTOR)));
						}
						else
						{
							rect.x = targetX;
						}
					}
					else if (definition.DefaultMove.x == 0)
					{
						// Without Move or DefaultMove, narrow textures are centred horizontally,
						// so a UV width of 3 gives x = -1, spanning -1 to 2; other textures start
						// at 0, and wide ones are centred vertically the same way below.
						if (widthFactor < 1f)
						{
							rect.x = -0.5f * (rect.width - 1f);
						}
						else
						{
							rect.x = 0;
						}
					}
				
					if (definition.Move.y != 0)
					{
						float targetY = (float)(definition.Move.y * currentHeight * MOVE_FACTOR);
						if (definition.MaxMove.y != 0)
						{
							rect.y = rect.y + (float)(Math.Min(targetY - rect.y, (deltaTime * definition.MaxMove.y * MOVE_FACTOR)));
						}
						else
						{
							rect.y = targetY;
						}
					}
					else if (definition.DefaultMove.y == 0)
					{
						if (widthFactor > 1)
						{
							rect.y = -0.5f * (rect.height - 1f);
						}
						else
						{
							rect.y = 0;
						}
					}
				
					background.uvRect = rect;
				}
				else
				{
					background.gameObject.SetActive(false);
				}
			}
		}

		private void instantiateBG(BackgroundAnimationDefinition bgDef, FadeDefinition def)
		{
			if (IsForeground == bgDef.IsForeground && def.Background == null)
			{
				// Parented to Target and kept inactive until a height change gives it an alpha
				// above zero.
				GameObject fadeImage = Instantiate<GameObject>(BackgroundPrefab, Target);
				fadeImage.SetActive(false);
				def.Background = fadeImage.GetComponent<RawImage>();
			}
		}

		private void clearDefinitions()
		{
			for (int i = 0; i < FadeDefinitions.Count; i++)
			{
				FadeDefinition def = FadeDefinitions[i];
				if (def.Background != null)
				{
					Destroy(def.Background.gameObject);
				}
			}
			FadeDefinitions.Clear();
		}

		private void OnSequenceChanged(object newValue)
		{
			string sequenceName = newValue as string;
			if (!string.IsNullOrEmpty(sequenceName))
			{
				this.clearDefinitions();

				List<BackgroundAnimationDefinition> bgDefinitions = Definitions.GetBackgroundAnimations(sequenceName);
				for (int i = 0; i < bgDefinitions.Count; i++)
				{
					FadeDefinition def = new FadeDefinition();
					FadeDefinitions.Add(def);

					def.Definition = bgDefinitions[i];
					instantiateBG(bgDefinitions[i], def);

					if (def.Background != null)
					{
						Sprite sprite = Resources.Load<Sprite>("TilingBGs/" + def.Definition.Background);
						def.Background.texture = sprite.texture;

						if (def.Definition.Rotation != 0)
						{
							float texSizeFactor = (float)def.Background.texture.width / (float)def.Background.texture.height;
							// Rotating images are resized by the texture's width-to-height ratio:
							// wider textures stretch the current width, and the others take height
							// times the ratio.
							if (texSizeFactor > 1)
							{
								def.Background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
									def.Background.rectTransform.rect.width * texSizeFactor);
							}
							else
							{
								def.Background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
									def.Background.rectTransform.rect.height * texSizeFactor);

							}
						}
						else
						{
							def.Background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
								def.Background.rectTransform.rect.width);
						}

						Rect uvRect = def.Background.uvRect;
						uvRect.x = def.Definition.StartPosition.x;
						uvRect.y = def.Definition.StartPosition.y;
						def.Background.uvRect = uvRect;

						// Anchor is a fraction of the image's own size, so Anchor.x 0.5 on a
						// 400-wide image places it 200 units to the right.
						def.Background.rectTransform.localPosition = new Vector3(def.Definition.Anchor.x * def.Background.rectTransform.rect.width,
							def.Definition.Anchor.y * def.Background.rectTransform.rect.height);
						def.Background.rectTransform.pivot = def.Definition.Pivot;
						def.Background.rectTransform.localRotation = Quaternion.AngleAxis(def.Definition.StartRotation, Vector3.forward);

						if (!string.IsNullOrEmpty(def.Definition.Material))
						{
							Material mat = Resources.Load<Material>(def.Definition.Material);
							def.Background.material = mat;
						}
						else
						{
							def.Background.material = null;
						}
					}
				}
				// Reapplies the current height so the new images get their alpha and UV at once.
				OnValueChanged(currentHeight);
			}
			else
			{
				this.clearDefinitions();
			}
		}
	}
}

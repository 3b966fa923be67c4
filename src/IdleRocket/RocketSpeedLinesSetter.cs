/*
 * Draws speed-line overlays whose visibility follows a bound double speed value. Awake creates one
 * RawImage per SPEED_BUCKETS entry from BackgroundPrefab under Target, each with a staggered UV
 * offset and its bucket alpha. Update then scrolls, zooms and fades each overlay every frame.
 * Visible overlays fade in from zero to their bucket alpha, with a green tint and 0.25 more alpha
 * while a money or science boost item is held. Hidden overlays fade out and are then deactivated.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {

	public class RocketSpeedLinesSetter : ComponentSingleSetter<RectTransform, double> {
		private static Color BOOST_COLOR = new Color(0,1,0.2509804f);
		public static readonly double[] SPEED_BUCKETS = new[] { 0.05, 0.35, 0.75 };
		/// <summary>
		/// Only indices below SPEED_BUCKETS.Length are read here and in SCALES.
		/// </summary>
		public static readonly float[] SPEEDS = new[] { 1.2f, 1.3f, 1.4f, 1.5f, 1.6f, 1.7f };
		public static readonly float[] SCALES = new[]{ 1f, 1.1f, 1.15f, 1.2f, 1.25f, 1.3f };
		private const int BG_COUNT = 1;
		private const float ALPHA_FADE = 0.2f;
		private const float SPEED_FACTOR = 0.3f;
		public bool IsForeground = false;
		public GameObject BackgroundPrefab;
		private RawImage[] SpeedBGs;
		private double currentSpeed;

		private float getBucketAlpha(int bucket) {
			// Gives 0.15, 0.19 and 0.23 for buckets 0, 1 and 2.
			return 0.15f + bucket * 0.04f;
		}

		protected override void Awake() {
			base.Awake();

			var cnt = SPEED_BUCKETS.Length;
			SpeedBGs = new RawImage[cnt];
			for (int i = 0; i < cnt; i++) {
				var bg = Instantiate(BackgroundPrefab, Target);
				bg.SetActive(false);
				var rawImage = bg.GetComponent<RawImage>();
				var tex = Resources.Load<Sprite>("TilingBGs/Speed");
				rawImage.texture = tex.texture;
				var uv = rawImage.uvRect;
				// Background layers start at 0, 0.15 and 0.3; foreground layers start at 0.45, 0.6
				// and 0.75, so the two layers do not line up.
				var yOff = 0.15f * i + (IsForeground ? 0.45f : 0);
				uv.y = yOff;
				uv.x = yOff;
				rawImage.uvRect = uv;
				rawImage.color = new Color(1,1,1, getBucketAlpha(i));
				SpeedBGs[i] = rawImage;
			}
		}

		protected override void OnValueChanged(double newValue) {
			currentSpeed = newValue;
		}

		private void setupImageForSpeed(RawImage img, int index) {
			// A bucket shows when the speed exceeds its threshold and does not exceed the
			// threshold two buckets up, if there is one. Bucket 0 shows for 0.05 < s ≤ 0.75;
			// buckets 1 and 2 need only s > 0.35 or s > 0.75.
			var visible = currentSpeed > SPEED_BUCKETS[index] && (SPEED_BUCKETS.Length <= index + 2 || currentSpeed <= SPEED_BUCKETS[index+2]);
			var uv = img.uvRect;
			// BG_COUNT is 1, so index % BG_COUNT is 0, and speedMod is 0.075 for the foreground
			// and 0 for the background.
			var speedMod = (index % BG_COUNT + (IsForeground ? 1 : 0)) * SPEED_FACTOR * 0.25f;
			// Example: bucket 0 scrolls 1.2 × 0.3 = 0.36 UV units per second in the background and
			// 1.2 × 0.375 = 0.45 in the foreground.
			var speed = SPEEDS[index] * (SPEED_FACTOR + speedMod) * Time.deltaTime;
			uv.y += speed;

			var imgScale = SCALES[index];
			var shrink = 1f / imgScale;

			// Example: a scale of 1.1 shows about 0.909 of the texture height.
			uv.height = 1 / imgScale;
			var aspectRatio = (float)img.texture.width / img.texture.height;
			var aspectRatioContainer = img.rectTransform.rect.width / img.rectTransform.rect.height;
			// Matches the container's aspect, then zooms so the texture shows at SCALES[index] times
			// its size.
			uv.width = aspectRatioContainer / aspectRatio * shrink;

			img.uvRect = uv;

			if (visible) {
				var wasActive = img.gameObject.activeSelf;
				img.gameObject.SetActive(true);

				var boostActive = MelnoviaMain.Instance.DataManager.GetItemAmount("MoneyBoostEffect", 0) > 0 ||
				                  MelnoviaMain.Instance.DataManager.GetItemAmount("ScienceBoostEffect", 0) > 0;
				// The tint switches at once, while the alpha eases toward the target.
				var newColor = new Color(1, 1, 1, img.color.a);
				var targetAlpha = getBucketAlpha(index);
				
				if (boostActive) {
					newColor = new Color(BOOST_COLOR.r, BOOST_COLOR.g, BOOST_COLOR.b, img.color.a);
					targetAlpha += 0.25f;
				}

				// At 0.2 alpha per second, the fade from 0 to 0.15 takes 0.75 s; with a boost,
				// reaching 0.4 takes 2 s.
				if (!wasActive) {
					// only fade in starting from 0
					newColor.a = 0;
				}
				else if (newColor.a < targetAlpha) {
					newColor.a = Math.Min(newColor.a + ALPHA_FADE * Time.deltaTime, targetAlpha);
				}

				img.color = newColor;
			} else if (img.gameObject.activeSelf) {
				// A negative speed hides the overlay at once; otherwise it fades at 0.2 per second
				// and is deactivated on the frame after it reaches 0.
				if (img.color.a <= 0 || currentSpeed < 0) {
					img.gameObject.SetActive(false);
				}
				else {
					var fadedOut = new Color(img.color.r, img.color.g, img.color.b, Math.Max(img.color.a - ALPHA_FADE * Time.deltaTime, 0));
					img.color = fadedOut;
				}
			}
		}
		
		public void Update() {
			for (int i = 0; i < SpeedBGs.Length; i++) {
				var img = SpeedBGs[i];
				setupImageForSpeed(img, i);
			}
		}
	}
}

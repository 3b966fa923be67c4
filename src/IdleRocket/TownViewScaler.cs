/*
 * Keeps a town view sized to the screen. Refresh caches every RectTransform beneath this object
 * along with its Image and TownViewScaleObject. When the screen size changes, Update moves and
 * resizes them all by a multiplier taken from the screen's aspect ratio against this object's
 * image. Positions are divided by the previous multiplier and multiplied by the new one, so the
 * cached lists must line up index by index with the children.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


namespace IdleRocket
{
	[ExecuteInEditMode]
	public class TownViewScaler : MonoBehaviour
	{
		private List<RectTransform> childs = new List<RectTransform>();
		private List<Image> images = new List<Image>();
		private List<TownViewScaleObject> townViewScaleObjects = new List<TownViewScaleObject>();
		private List<Vector2> imageSize = new List<Vector2>();
		private Image image;
		private float imageRatio = 1;

		/// <summary>
		/// Also read by TownViewCar to convert its speed into local units.
		/// </summary>
		public float BuildingsScaleFactor = 0.5f;

		[SerializeField]
		private float aspectRatio = 1;

		/// <summary>
		/// Serialized so the multiplier already baked into saved positions survives reloads; -1
		/// means none has been applied yet.
		/// </summary>
		[SerializeField]
		private float lastMultiplier = -1;

		private int lastWidth;
		private int lastHeight;
		private float lastBuildingsScaleFactor;

		void OnEnable()
		{
			Refresh();
		}

		void Start()
		{
			Refresh();
		}

		void Refresh()
		{
			Debug.Log("Refreshing Town View Scaler");
			image = GetComponent<Image>();

			childs.Clear();
			images.Clear();
			townViewScaleObjects.Clear();
			imageSize.Clear();

			imageRatio = image.preferredHeight / image.preferredWidth;

			aspectRatio = (float)Screen.height / (float)Screen.width;

			// Zeroing these forces the next Update to rescale.
			lastWidth = 0;
			lastHeight = 0;

			// Includes inactive children and this object itself, which Update skips.
			Transform[] possibleRTransforms = GetComponentsInChildren<Transform>(true);
			for(int i = 0; i < possibleRTransforms.Length; i++)
			{
				if(possibleRTransforms[i] is RectTransform)
				{
					Transform t = possibleRTransforms[i];
					Image im = t.GetComponent<Image>();
					TownViewScaleObject townViewScaleObject = t.GetComponent<TownViewScaleObject>();
					childs.Add(t as RectTransform);
					images.Add(im);
					townViewScaleObjects.Add(townViewScaleObject);
					imageSize.Add(im == null ? Vector2.one : new Vector2(im.preferredWidth, im.preferredHeight));

					bool canScale = townViewScaleObject == null || !townViewScaleObject.NoScaling;
					bool canMove = townViewScaleObject == null || !townViewScaleObject.NoMoving;
					float scaleMultiplier = townViewScaleObject == null ? 1 : townViewScaleObject.ScaleMultiplier;

					if(t != transform && canScale)
						childs[childs.Count - 1].sizeDelta = (im == null ? Vector2.one : new Vector2(im.preferredWidth, im.preferredHeight)) * BuildingsScaleFactor * scaleMultiplier * lastMultiplier;
				}
			}
		}

		void Update()
		{
			if(lastWidth != Screen.width || lastHeight != Screen.height || BuildingsScaleFactor != lastBuildingsScaleFactor)
			{
				// A change in child count triggers full re-collection so the index-aligned lists
				// stay valid.
				Transform[] possibleRTransforms = GetComponentsInChildren<Transform>(true);
				if(childs.Count != possibleRTransforms.Length)
				{
					Refresh();
				}

				aspectRatio = (float)Screen.height / (float)Screen.width;

				lastWidth = Screen.width;
				lastHeight = Screen.height;

				float multiplier = GetMultiplier(aspectRatio);
				// On the first pass the current multiplier is taken as the old one, so positions
				// stay as they are.
				if(lastMultiplier == -1)
					lastMultiplier = multiplier;
					
				for(int i = 0; i < childs.Count; i++)
				{
					if(childs[i] == transform)
						continue;

					RectTransform t = childs[i];
					if(t == null)
					{
						Refresh();
						break;
					}

					TownViewScaleObject townViewScaleObject = townViewScaleObjects[i];

					bool canScale = townViewScaleObject == null || !townViewScaleObject.NoScaling;
					bool canMove = townViewScaleObject == null || !townViewScaleObject.NoMoving;
					float scaleMultiplier = townViewScaleObject == null ? 1 : townViewScaleObject.ScaleMultiplier;

					if(!canScale && !canMove)
						continue;

					// Undoes the last multiplier to get the base position; with old 1 and new 2.5,
					// a child at x 40 moves to 100.
					Vector3 positionScaled = t.localPosition / lastMultiplier;
					if(canMove)
						t.localPosition = positionScaled * multiplier;
					
					if(canScale)
						t.sizeDelta = (images[i] == null ? Vector2.one : new Vector2(images[i].preferredWidth, images[i].preferredHeight)) * BuildingsScaleFactor * scaleMultiplier * multiplier;
				}

				lastMultiplier = multiplier;
			}
		}

		float GetMultiplier(float ratio)
		{
			// The image's height-to-width ratio over the screen's, floored at 1.2, then divided by
			// 1.2: imageRatio 2 on a 1080×1920 screen gives 2/1.78 ≈ 1.13, floored to 1.2, so 1;
			// on 1920×1080 it gives 3.56/1.2 ≈ 2.96.
			return ( imageRatio / ratio > 1.2f ? imageRatio / ratio : 1.2f ) / 1.2f;
		}

		public float GetMultiplier()
		{
			return lastMultiplier;
		}
	}
}

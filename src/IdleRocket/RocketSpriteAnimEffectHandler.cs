/*
 * Cycles each registered part's Image through Frames, one frame per TimePerFrame seconds, and
 * scales the parts by Scale. A long frame advances several frames at once, and the shared frame
 * index keeps every part in step.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {

	public class RocketSpriteAnimEffectHandler : RocketFadeEffectHandler {
		public float TimePerFrame = 0.04f;
		private float timeSinceFrameStart = 0;
		public float Scale = 2f;
		public Sprite[] Frames;
		private int currentFrame;
		
		public void Update() {
			timeSinceFrameStart += Time.deltaTime;
			while(timeSinceFrameStart > TimePerFrame){
				timeSinceFrameStart -= TimePerFrame;
				currentFrame = (currentFrame + 1) % Frames.Length;
				var sp = Frames[currentFrame];
				foreach (var kvp in parts) {
					for (int i = 0; i < kvp.Value.Count; i++) {
						var image = kvp.Value[i].GetComponent<Image>();
						image.sprite = sp;
						image.transform.localScale = new Vector3(Scale, Scale, 1);
					}
				}
			}
		}
	}
}

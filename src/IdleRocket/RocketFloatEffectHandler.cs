/*
 * Makes registered parts drift around a base position, on top of the inherited fade behaviour.
 * Each fixed step, x sways on the sine of a shared phase, while y and rotation ease toward
 * randomly wandering targets. Y movement stops during 3-second pauses; rotation does not.
 * PositionUpdated stores a part's new base position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace IdleRocket
{
	public class RocketFloatEffectHandler : RocketFadeEffectHandler
	{
		private class FloatInfo
		{
			/// <summary>
			/// Zero until PositionUpdated first stores the part's position.
			/// </summary>
			public Vector3 BasePosition;
			public float xTarget = 0;
			public float xFactor = 0;
			public float yTarget = 0;
			public float yFactor = 0;
			public float rotaTarget = 0;
			public float rotaFactor = 0;
		}

		private float pauseTimer = 0f;
		
		public float OffsetChangeFactor = 0.006f;
		public float TargetChangeFactor = 0.01f;
		/// <summary>
		/// Sine phase for the x sway; FixedUpdate adds 0.01 per part per step, so all parts share
		/// one advancing phase.
		/// </summary>
		public float speed = 1f;

		public float MaxXDistance = 750f;
		public float MaxYDistance = 400f;
		public float MaxRota = 60f;

		private bool move = true;
		private float moveTimer = 1f;
		
		private Dictionary<RectTransform, FloatInfo> FloatInfos = new Dictionary<RectTransform, FloatInfo>();

		public override void RegisterPart(RectTransform part, string state, string effectSprite = "")
		{
			base.RegisterPart(part, state);
			
			FloatInfo info = new FloatInfo();

			// Add throws if the same part is registered twice.
			FloatInfos.Add(part, info);
		}

		public override void RemovePart(RectTransform part, string state)
		{
			FloatInfos.Remove(part);
			base.RemovePart(part, state);
		}

		public override void PositionUpdated(RectTransform rectTransform)
		{
			if (FloatInfos.ContainsKey(rectTransform))
			{
				FloatInfo floatInfo = FloatInfos[rectTransform];
				floatInfo.BasePosition = rectTransform.position;

				updatePartFromFloatInfo(rectTransform, floatInfo);
			}
		}

		private void updatePartFromFloatInfo(RectTransform part, FloatInfo floatInfo)
		{
			// The z coordinate is set to zero, and the rotation is replaced outright with
			// rotaFactor times 15 degrees.
			part.position = new Vector3(floatInfo.xFactor + floatInfo.BasePosition.x, floatInfo.yFactor + floatInfo.BasePosition.y);
			part.rotation = Quaternion.AngleAxis(floatInfo.rotaFactor * 15f, Vector3.forward);
		}

		public void FixedUpdate()
		{
			foreach (KeyValuePair<RectTransform, FloatInfo> kvp in FloatInfos)
			{
				RectTransform part = kvp.Key;
				FloatInfo floatInfo = kvp.Value;

				if (move)
				{
					floatInfo.xFactor = UnityEngine.Mathf.Sin(speed) * 6.0f;
					speed += 0.01f;
			
					// The draw range is shifted by the current target, which pulls it back toward
					// zero: target 100, factor 0.01 and MaxYDistance 400 give a new target between
					// 94 and 102.
					floatInfo.yTarget = floatInfo.yTarget * (1 - TargetChangeFactor) + UnityEngine.Random.Range(-MaxYDistance - floatInfo.yTarget, MaxYDistance - floatInfo.yTarget) * TargetChangeFactor;
					floatInfo.yFactor = floatInfo.yFactor * (1 - OffsetChangeFactor) + floatInfo.yTarget * OffsetChangeFactor;
			
					// The timers and move flag are shared by all parts and updated once per part,
					// so with n parts they run out n times faster; once moveTimer is spent, each
					// check pauses with a 24 in 100 chance, since the integer draw is 0 to 99.
					if (moveTimer >= 0)
					{
						moveTimer -= UnityEngine.Time.deltaTime;
					}
					else if (UnityEngine.Random.Range(0, 100) > 75)
					{
						pauseTimer = 3f;
						move = false;
					}
				}
				else
				{
					if (pauseTimer >= 0)
					{
						pauseTimer -= UnityEngine.Time.deltaTime;
					}
					else
					{
						move = true;
						moveTimer = 8f;
					}
				}

				floatInfo.rotaTarget = floatInfo.rotaTarget * (1 - TargetChangeFactor) + UnityEngine.Random.Range(-MaxRota - floatInfo.rotaTarget, MaxRota - floatInfo.rotaTarget) * TargetChangeFactor;
				floatInfo.rotaFactor = floatInfo.rotaFactor * (1 - OffsetChangeFactor) + floatInfo.rotaTarget * OffsetChangeFactor;
		
				updatePartFromFloatInfo(part, floatInfo);
			}
		}
	}
}

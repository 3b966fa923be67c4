/*
 * Plain data holder for one background layer's animation: a height range, alpha from StartAlpha to
 * EndAlpha, rotation, anchor, start position and movement limits, material, foreground flag and
 * colour. The initialised fields default to unit scale, a centred pivot, full alpha and white, so
 * a definition that leaves them out starts from these values.
 */
using UnityEngine;

namespace IdleRocket
{
    public class BackgroundAnimationDefinition
    {
        public double StartHeight;
        public double EndHeight;
        public float EndAlpha;
        public string Background;
        public Vector2 Scale = Vector2.one;
        /// <summary>
        /// Vector2.one / 2f is (0.5, 0.5), the centre.
        /// </summary>
        public Vector2 Pivot = Vector2.one / 2f;
        public float StartAlpha = 1f;
        public float StartRotation;
        public float Rotation;
        public Vector2 Anchor;
        public Vector2 StartPosition;
        public Vector2 DefaultMove;
        public Vector2 Move;
        public Vector2 MaxMove;
        public string Material;
        public bool YoyoAlpha;
        public bool IsForeground;
        public Color Color = Color.white;
    }
}

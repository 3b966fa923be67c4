/*
 * Describes how a component is drawn, starting from a given tier. Each layouted part has an image
 * and Vector3 positions keyed by slot name. Each sub-part has an image, an anchor, an anchor slot
 * name, and effect and state strings. Both lists start empty, so a definition without parts gives
 * empty lists rather than null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IdleRocket
{
    public class ComponentVisualsDefinition
    {
        public int StartTier;
        public List<ComponentVisualsDefinition.LayoutedPart> LayoutedParts = new List<ComponentVisualsDefinition.LayoutedPart>();
        public List<ComponentVisualsDefinition.SubPart> SubParts = new List<ComponentVisualsDefinition.SubPart>();

        public class LayoutedPart
        {
            public string Image;
            public Dictionary<string, Vector3> Slots = new Dictionary<string, Vector3>();
        }

        public class SubPart
        {
            /// <summary>
            /// The default anchor is (0.5, 0.0), the horizontal middle at zero height.
            /// </summary>
            public Vector2 Anchor = new Vector2(0.5f, 0.0f);
            public string Image;
            public string AnchorSlot;
            public string Effect;
            public string State;
        }
    }
}

using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Marks the root canvas; CurrentScaleFactor is the canvas scale that view offsets given in
    /// canvas units are multiplied with.
    /// </summary>
    public class DpCanvasScaler : MonoBehaviour
    {
        public static float CurrentScaleFactor = 1f;
    }
}

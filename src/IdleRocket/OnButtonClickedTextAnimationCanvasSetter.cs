/*
 * On Start, hands the sibling text animation the TextPool found on the root of this object's
 * hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using Melnovia;

namespace IdleRocket
{
    [RequireComponent(typeof(OnButtonClickedTextAnimation))]
    public class OnButtonClickedTextAnimationCanvasSetter : MonoBehaviour
    {
        private void Start()
        {
            GetComponent<OnButtonClickedTextAnimation>().Pool = transform.root.GetComponent<TextPool>();
        }
    }
}

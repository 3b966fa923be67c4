/*
 * Colors an optional Image and an optional TMP text from a gradient, sampled at the bound double
 * value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Slash.Unity.DataBind.Foundation.Setters;

namespace IdleRocket
{
    public class GradientPercentageColorSetter : SingleSetter<double>
    {
        public Image TargetImage;
        public TextMeshProUGUI TargetText;

        public Gradient ColorGradient;

        protected override void OnValueChanged(double newValue)
        {
            // The value is the gradient's time, so 0 gives the color at the left end and 1 the
            // color at the right end.
            Color gradientColor = ColorGradient.Evaluate((float)newValue);
            if (TargetImage != null)
            {
                TargetImage.color = gradientColor;
            }
            if (TargetText != null)
            {
                TargetText.color = gradientColor;
            }
        }
    }
}

/*
 * Swaps a UI Image's sprite between two assigned sprites whenever the bool value changes.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

public class DependencyImageSetter : SingleSetter<bool> {
    public Sprite TrueImage;
    public Sprite FalseImage;
    public Image TargetImage;
    /// <summary>
    /// TargetImage must be assigned before any value arrives, or this throws.
    /// </summary>
    protected override void OnValueChanged(bool newValue) {
        TargetImage.sprite = newValue ? TrueImage : FalseImage;
    }
}

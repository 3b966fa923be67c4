/*
 * Plays a short scale pop on a target object whenever the bound flag turns true.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using DG.Tweening;

public class PopAnimationSetter : SingleSetter<bool>
{

    public GameObject ObjectToAnimate;

    public void Awake()
    {
        base.Awake();
        if(ObjectToAnimate == null)
        {
            // With no target assigned, the pop plays on this object.
            ObjectToAnimate = gameObject;
        }
    }

    protected override void OnValueChanged(bool newValue)
    {
        // A false value does nothing. Each true value grows the target to 1.2 and back to 1 over
        // 0.4 seconds in total.
        if (newValue)
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(ObjectToAnimate.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.2f));
            seq.Append(ObjectToAnimate.transform.DOScale(Vector3.one, 0.2f));
        }
    }
}

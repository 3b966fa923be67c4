/*
 * Writes a bound integer into a GridLayoutGroup's constraintCount, for example to change how many
 * columns or rows it keeps.
 */
using UnityEngine;
using UnityEngine.UI;
using Slash.Unity.DataBind.Foundation.Setters;

namespace IdleRocket
{
    public class GridLayoutGroupConstraintSetter : SingleSetter<int>
    {
        [SerializeField]
        private GridLayoutGroup layout;

        protected override void OnValueChanged(int newValue)
        {
            layout.constraintCount = newValue;
        }
    }
}

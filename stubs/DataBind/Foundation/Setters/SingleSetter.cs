// Stand-in for Slash.Unity.DataBind's SingleSetter<T>: a setter that hands its bound value on as a T.
using System;
using System.Globalization;

namespace Slash.Unity.DataBind.Foundation.Setters
{
    public abstract class SingleSetter<T> : Setter
    {
        protected override void OnObjectValueChanged(object newValue)
        {
            this.OnValueChanged(convert(newValue));
        }

        protected virtual void OnValueChanged(T newValue)
        {
        }

        private static T convert(object value)
        {
            if (value == null)
            {
                return default(T);
            }
            if (value is T)
            {
                return (T)value;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(string))
            {
                return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                return (T)(value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value));
            }
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

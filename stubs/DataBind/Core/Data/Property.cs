// Stand-in for Slash.Unity.DataBind's Property and Property<T>: a bindable value that tells its
// listeners synchronously, and only when the value really changes.
using System;
using System.Collections.Generic;

namespace Slash.Unity.DataBind.Core.Data
{
    /// <summary>
    /// Untyped face of a property, so bindings can listen to any Property&lt;T&gt; field.
    /// </summary>
    public abstract class Property
    {
        public event Action ValueChanged;

        public abstract object GetValue();

        protected void OnValueChanged()
        {
            var handler = this.ValueChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }

    public class Property<T> : Property
    {
        private T value;

        public Property()
        {
        }

        public Property(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get { return this.value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                this.OnValueChanged();
            }
        }

        public override object GetValue()
        {
            return this.value;
        }
    }

    public class BoolProperty : Property<bool>
    {
        public BoolProperty()
        {
        }

        public BoolProperty(bool value) : base(value)
        {
        }
    }

    public class IntProperty : Property<int>
    {
        public IntProperty()
        {
        }

        public IntProperty(int value) : base(value)
        {
        }
    }

    public class FloatProperty : Property<float>
    {
        public FloatProperty()
        {
        }

        public FloatProperty(float value) : base(value)
        {
        }
    }

    public class DoubleProperty : Property<double>
    {
        public DoubleProperty()
        {
        }

        public DoubleProperty(double value) : base(value)
        {
        }
    }
}

// Stands in for Java.Lang.Object and the boxed Java values (String, Integer, Long, Boolean, Double, Float) of Mono.Android.
namespace Java.Lang
{
    public partial class Object : global::System.IDisposable
    {
        public Object() { }

        /// <summary>
        /// The handle and ownership arguments are ignored, while Mono.Android's constructor wraps
        /// the JNI reference it is given.
        /// </summary>
        public Object(global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) { }

        public void Dispose()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing is released here, while Mono.Android's Dispose frees the object's JNI reference.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        /// <summary>The .NET value a boxed Java value carries (the object itself for other classes).</summary>
        internal virtual object BoxedValue => this;

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(string[] value) => Box(value);

        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator int(Object value) => global::System.Convert.ToInt32(value.BoxedValue);

        /// <summary>Wraps a .NET value the way Xamarin's marshalling does (null stays null).</summary>
        internal static Object Box(object value) => value switch
        {
            null => null,
            Object o => o,
            string s => new String(s),
            int i => new Integer(i),
            long l => new Long(l),
            bool b => new Boolean(b),
            double d => new Double(d),
            float f => new Float(f),
            _ => new Boxed(value)
        };

        private sealed class Boxed : Object
        {
            private readonly object _value;
            public Boxed(object value) { _value = value; }
            internal override object BoxedValue => _value;
            public override string ToString() => _value.ToString();
        }
    }

    public abstract class JavaValue<T> : Object
    {
        private readonly T _value;
        protected JavaValue(T value) { _value = value; }
        internal override object BoxedValue => _value;
        /// <summary>
        /// A whole double prints as "1" here, where java.lang.Double's toString gives "1.0"; a
        /// whole float does the same.
        /// </summary>
        public override string ToString() => _value is bool b ? (b ? "true" : "false") : global::System.Convert.ToString(_value, global::System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is JavaValue<T> other && Equals(_value, other._value);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
    }

    public sealed partial class String : JavaValue<string> { public String(string value) : base(value) { } }
    public sealed partial class Integer : JavaValue<int> { public Integer(int value) : base(value) { } }
    public sealed partial class Long : JavaValue<long> { public Long(long value) : base(value) { } }
    public sealed partial class Boolean : JavaValue<bool> { public Boolean(bool value) : base(value) { } }
    public sealed partial class Double : JavaValue<double> { public Double(double value) : base(value) { } }
    public sealed partial class Float : JavaValue<float> { public Float(float value) : base(value) { } }
}

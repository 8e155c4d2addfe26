// Stand-in for the Java side of Mono.Android (Java.Lang, Java.Util, Java.Text, Java.IO): plain .NET objects that
// carry the value they wrap; Class and Method reflect on the .NET object the way Java reflection would on its class.
using System;
using System.Globalization;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        internal Object(object value) { Value = value; }

        /// <summary>The .NET value this Java object carries (a string, number, bool, date, or the object itself).</summary>
        public object Value { get; protected set; }

        public Class Class => new Class(GetType());

        public static implicit operator Object(bool value) => new Boolean(value);
        public static explicit operator bool(Object value) => (bool)value.Value;

        public override string ToString() => Value?.ToString() ?? base.ToString();
        /// <summary>
        /// Dispose does nothing here. In Mono.Android it releases the object's handle on its Java
        /// peer.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class String : Object { public String(string value) : base(value) { } }
    public sealed class Integer : Object { public Integer(int value) : base(value) { } }
    public sealed class Long : Object { public Long(long value) : base(value) { } }
    public sealed class Double : Object { public Double(double value) : base(value) { } }
    public sealed class Float : Object { public Float(float value) : base(value) { } }
    public sealed class Boolean : Object { public Boolean(bool value) : base(value) { } }

    public sealed class Class : Object
    {
        public Class(Type type) { Type = type; Value = type; }
        public Type Type { get; }
        public string Name => Type.FullName;

        public static Class FromType(Type type) => new Class(type);

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            var types = (parameterTypes ?? Array.Empty<Class>()).Select(c => c.Type).ToArray();
            var method = Type.GetMethod(name, types);
            if (method == null)
            {
                throw new NoSuchMethodException(name);
            }
            return new Reflect.Method(method);
        }
    }

    public class NoSuchMethodException : Exception { public NoSuchMethodException(string name) : base(name) { } }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        private readonly System.Reflection.MethodInfo method;
        public Method(System.Reflection.MethodInfo method) { this.method = method; }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            var result = method.Invoke(obj, args?.Select(a => a?.Value ?? a).ToArray());
            return result switch
            {
                null => null,
                Java.Lang.Object o => o,
                bool b => new Java.Lang.Boolean(b),
                int i => new Java.Lang.Integer(i),
                string s => new Java.Lang.String(s),
                _ => new Java.Lang.Object(result),
            };
        }
    }
}

namespace Java.Util
{
    /// <summary>
    /// The constructor throws for a month outside 0 to 11 or a day past the month's end. Java's
    /// constructor rolls such values over instead, so month 12 of one year becomes January of the
    /// next.
    /// </summary>
    public sealed class Date : Java.Lang.Object
    {
        /// <summary>Years since 1900, month 0-based, as Java's deprecated constructor takes them.</summary>
        public Date(int year, int month, int day) { Value = new DateTime(year + 1900, month + 1, day); }
    }

    public sealed class Locale : Java.Lang.Object
    {
        private readonly CultureInfo culture;
        private Locale(CultureInfo culture) { this.culture = culture; Value = culture; }

        public enum Category { Display, Format }

        /// <summary>Country code of the locale (empty for a neutral culture).</summary>
        public string Country
        {
            get
            {
                try { return culture.IsNeutralCulture || culture.LCID == CultureInfo.InvariantCulture.LCID ? string.Empty : new RegionInfo(culture.Name).TwoLetterISORegionName; }
                catch (ArgumentException) { return string.Empty; }
            }
        }

        public static Locale GetDefault(Category category)
            => new Locale(category == Category.Display ? CultureInfo.CurrentUICulture : CultureInfo.CurrentCulture);
    }
}

namespace Java.Text
{
    public class SimpleDateFormat : Java.Lang.Object
    {
        private readonly string pattern;
        public SimpleDateFormat(string pattern) { this.pattern = pattern; Value = pattern; }
        public string ToLocalizedPattern() => pattern;
    }
}

namespace Java.IO
{
    /// <summary>An open file: here the path of the asset it reads.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor(string path) { Path = path; Value = path; }
        public string Path { get; }
    }
}

namespace Java.IO
{
    public class IOException : System.IO.IOException { public IOException(string message) : base(message) { } }
    public class FileNotFoundException : IOException { public FileNotFoundException(string message) : base(message) { } }
}

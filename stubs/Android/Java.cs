// Plain stand-in of the Android platform for running the app here: the Java interop types
// (Java.Lang.Object wraps plain .NET values the way the bindings convert them).
using System;
using System.Globalization;
using System.IO;

namespace Java.Lang
{
    public interface ICharSequence { }

    public class Object : IDisposable
    {
        internal readonly object Value;

        public Object() { }
        internal Object(object value) { Value = value; }

        internal static Object Wrap(object value) => value == null ? null : value as Object ?? new Object(value);
        internal static object Unwrap(Object value) => value?.Value ?? value;

        public static implicit operator Object(string value) => Wrap(value);
        public static implicit operator Object(int value) => Wrap(value);
        public static implicit operator Object(long value) => Wrap(value);
        public static implicit operator Object(long? value) => Wrap(value);

        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator long(Object value) => Convert.ToInt64(value.Value);

        public override string ToString() => Value == null ? base.ToString() : Convert.ToString(Value, CultureInfo.CurrentCulture);
        public override bool Equals(object obj) => Value == null ? ReferenceEquals(this, obj) : Equals(Value, (obj as Object)?.Value ?? obj);
        public override int GetHashCode() => Value?.GetHashCode() ?? base.GetHashCode();
        /// <summary>
        /// Does nothing in this stub, while disposing a Java.Lang.Object in Xamarin.Android
        /// releases its reference to the Java peer.
        /// </summary>
        public void Dispose() { }
    }
}

namespace Java.IO
{
    public class FileDescriptor : Java.Lang.Object
    {
        internal readonly string Path;
        internal FileDescriptor(string path) { Path = path; }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        readonly FileStream stream;
        public FileOutputStream(FileDescriptor fd) { stream = new FileStream(fd.Path, FileMode.Create); }
        public void Write(byte[] buffer) => stream.Write(buffer, 0, buffer.Length);
        public void Close() => stream.Dispose();
    }
}

namespace Java.Util { public class Placeholder { } }
namespace Java.Nio { public class Placeholder { } }
namespace Java.Sql { public class Placeholder { } }

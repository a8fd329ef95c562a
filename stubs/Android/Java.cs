// Plain stand-in for the Java runtime types (java.lang, java.io, java.util) that the app reaches
// through Xamarin.Android: only the members the app calls, over .NET.
using System;
using System.Text.RegularExpressions;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public class Object : IDisposable
    {
        public virtual Class Class => new Class(GetType().Name);

        public void Dispose()
        {
        }
    }

    public sealed class Class
    {
        public Class(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>A .NET value handed out where Java gives a java.lang.Object (Bundle.Get).</summary>
    internal sealed class Boxed : Object
    {
        private readonly object _value;

        public Boxed(object value)
        {
            _value = value;
        }

        public override Class Class => new Class(_value.GetType().Name);

        public override string ToString() => _value.ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;

        /// <summary>java.lang.String.format for the %s and %d conversions.</summary>
        public static string Format(string format, params object[] args)
        {
            var next = 0;
            // Only %s, %d and %% are handled, and each argument goes through Convert.ToString: a
            // null gives an empty string where Java prints null, and too few arguments throw
            // IndexOutOfRangeException, not MissingFormatArgumentException.
            return Regex.Replace(format, "%[sd%]", m => m.Value == "%%" ? "%" : Convert.ToString(args[next++]));
        }
    }

    public sealed class Integer : Object
    {
        private readonly int _value;

        public Integer(int value)
        {
            _value = value;
        }

        public double DoubleValue() => _value;

        public static implicit operator int(Integer value) => value._value;
    }

    public sealed class Boolean : Object
    {
        public static readonly Boolean True = new Boolean();
    }

    public class Exception : System.Exception
    {
    }

    public static class JavaSystem
    {
        public static void Gc() => GC.Collect();
    }

    public static class Math
    {
        public static long Round(double value) => (long)System.Math.Floor(value + 0.5);

        public static double Floor(double value) => System.Math.Floor(value);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public File(File parent, string child) : this(parent.Path + "/" + child)
        {
        }

        public File(string parent, string child) : this(parent + "/" + child)
        {
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        /// <summary>
        /// Returns true for a directory that already exists, where Java's mkdirs returns false.
        /// </summary>
        public bool Mkdirs() => System.IO.Directory.CreateDirectory(Path).Exists;

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private readonly string _name;

        public Locale(string name)
        {
            _name = name;
        }

        public static Locale Default { get; set; } = new Locale("en_US");

        public override string ToString() => _name;
    }
}

// Stand-in for EVMETOR.Core start-up contracts and utilities (outside library).
using System;
using System.Diagnostics;

namespace EVMETOR.Core
{
    /// <summary>A unit of start-up work, run in ascending Order.</summary>
    public interface IStartupTask
    {
        int Order { get; }
        string Description { get; }
        void Execute();
    }

    public class ApplicationStartupException : Exception
    {
        public ApplicationStartupException(string message, bool terminated = false, Exception inner = null)
            : base(message, inner)
        {
            Terminated = terminated;
        }

        /// <summary>Whether the start must stop the process.</summary>
        public bool Terminated { get; private set; }
    }

    public class CodeTimerResult
    {
        public string Name { get; set; }
        public int Iterations { get; set; }
        public long ElapsedMilliseconds { get; set; }
        public long ElapsedMillisecondsOnce { get { return Iterations > 0 ? ElapsedMilliseconds / Iterations : 0; } }
    }

    public static class CodeTimer
    {
        /// <summary>Runs action iteration times and measures it.</summary>
        public static CodeTimerResult Time(string name, int iteration, Action action)
        {
            var watch = Stopwatch.StartNew();
            for (int i = 0; i < iteration; i++) action();
            watch.Stop();
            return new CodeTimerResult { Name = name, Iterations = iteration, ElapsedMilliseconds = watch.ElapsedMilliseconds };
        }
    }

    /// <summary>A four-part version number (written as "1.2.3.4" in JSON and settings).</summary>
    [System.ComponentModel.TypeConverter(typeof(AppVersionConverter))]
    public class AppVersion : IComparable<AppVersion>
    {
        private readonly Version _version;

        public AppVersion(Version version)
        {
            _version = version ?? new Version(0, 0, 0, 0);
        }

        public AppVersion(string version) : this(Version.Parse(version)) { }

        public static readonly AppVersion MinimalVersion = new AppVersion(new Version(0, 0, 0, 0));

        /// <summary>The file version of the file, or MinimalVersion when it has none.</summary>
        public static AppVersion GetFileVersion(System.IO.FileInfo file)
        {
            if (file == null || !file.Exists) return MinimalVersion;
            var info = FileVersionInfo.GetVersionInfo(file.FullName);
            if (string.IsNullOrEmpty(info.FileVersion)) return MinimalVersion;
            return new AppVersion(new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart));
        }

        /// <summary>"1.2.3.4" as a version; empty or unreadable text gives MinimalVersion.</summary>
        public static implicit operator AppVersion(string version)
        {
            Version v;
            return Version.TryParse(version, out v) ? new AppVersion(v) : MinimalVersion;
        }

        public int CompareTo(AppVersion other) { return other == null ? 1 : _version.CompareTo(other._version); }
        public override bool Equals(object obj) { var o = obj as AppVersion; return !ReferenceEquals(o, null) && _version.Equals(o._version); }
        public override int GetHashCode() { return _version.GetHashCode(); }
        public override string ToString() { return _version.ToString(); }

        public static bool operator ==(AppVersion a, AppVersion b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(AppVersion a, AppVersion b) { return !(a == b); }
        public static bool operator >(AppVersion a, AppVersion b) { return a != null && a.CompareTo(b) > 0; }
        public static bool operator <(AppVersion a, AppVersion b) { return b != null && b.CompareTo(a) > 0; }
        public static bool operator >=(AppVersion a, AppVersion b) { return a == b || a > b; }
        public static bool operator <=(AppVersion a, AppVersion b) { return a == b || a < b; }
    }

    public class AppVersionConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            return value is string ? (AppVersion)(string)value : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            return destinationType == typeof(string) && value != null ? value.ToString() : base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

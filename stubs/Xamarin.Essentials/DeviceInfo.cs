// Stand-in for Xamarin.Essentials.DeviceInfo and DevicePlatform: the phone this runs as is an Android one.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        /// <summary>
        /// Manufacturer, Model and Version are fixed values here, where Essentials reads them from
        /// the device.
        /// </summary>
        public static string Manufacturer => "Generic";

        public static string Model => "Android phone";

        public static Version Version => new Version(13, 0);
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }
}

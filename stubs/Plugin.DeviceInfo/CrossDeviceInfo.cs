// Stand-in for Plugin.DeviceInfo written for this project: the host the app runs on is an Android phone.
using System;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform { Unknown, Android, iOS, WindowsPhone, Windows, WindowsTablet, SurfaceHub, Xbox, IoT, tvOS, watchOS, macOS }

    public enum Idiom { Unknown, Phone, Tablet, Desktop, TV, Watch, Car }

    public interface IDeviceInfo
    {
        Platform Platform { get; }
        Idiom Idiom { get; }
    }
}

namespace Plugin.DeviceInfo
{
    using Plugin.DeviceInfo.Abstractions;

    public class DeviceInfoImplementation : IDeviceInfo
    {
        /// <summary>
        /// Fixed here as an Android phone; the real plugin reports the device the app actually runs
        /// on.
        /// </summary>
        public Platform Platform => Platform.Android;
        public Idiom Idiom => Idiom.Phone;
    }

    public static class CrossDeviceInfo
    {
        static readonly Lazy<IDeviceInfo> implementation = new Lazy<IDeviceInfo>(() => new DeviceInfoImplementation());

        public static IDeviceInfo Current => implementation.Value;
    }
}

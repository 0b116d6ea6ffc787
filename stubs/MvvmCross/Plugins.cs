// Stand-in for MvvmCross 5's Location and PhoneCall plugin interfaces and data types (the platform implements the interfaces).
using System;

namespace MvvmCross.Plugins.Location
{
    /// <summary>
    /// Only Coarse is defined in this stub, unlike the MvvmCross Location plugin, whose enum also
    /// has Fine.
    /// </summary>
    public enum MvxLocationAccuracy
    {
        Coarse
    }

    public enum MvxLocationTrackingMode
    {
        Foreground,
        Background
    }

    public class MvxLocationOptions
    {
        public MvxLocationAccuracy Accuracy { get; set; }
        public TimeSpan TimeBetweenUpdates { get; set; }
        public MvxLocationTrackingMode TrackingMode { get; set; }
    }

    public class MvxCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class MvxGeoLocation
    {
        public MvxCoordinates Coordinates { get; set; }
    }

    public class MvxLocationError
    {
    }

    public interface IMvxLocationWatcher
    {
        void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error);

        void Stop();

        bool Started { get; }

        MvxGeoLocation CurrentLocation { get; }
    }
}

namespace MvvmCross.Plugins.PhoneCall
{
    public interface IMvxPhoneCallTask
    {
        void MakePhoneCall(string name, string number);
    }
}

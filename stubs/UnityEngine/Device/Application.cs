// Stand-in for Unity's Application, Screen, SleepTimeout and NetworkReachability on a 1080x1920 phone whose network
// state is Phone.Online.
namespace UnityEngine
{
    /// <summary>
    /// Screen is fixed at 1080x1920 and 420 dpi, where Unity reports the device's values;
    /// reachability follows Phone.Online.
    /// </summary>
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability =>
            Phone.Online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 420f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}

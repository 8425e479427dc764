// Stand-in for the Unity engine: the application, with no network and no renderer.
namespace UnityEngine
{
    public static class Application
    {
        public static NetworkReachability internetReachability
        {
            // This is always NotReachable here, unlike Unity, which reports the device's real
            // reachability.
            get { return NetworkReachability.NotReachable; }
        }

        public static void CaptureScreenshot(string filename)
        {
            // Nothing is rendered, so there is no picture to save.
        }
    }
}

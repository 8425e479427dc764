// Stand-in for the Unity engine: a web request; there is no network here, so it fails at once.
using System.Collections.Generic;

namespace UnityEngine
{
    public class WWW
    {
        public WWW(string url)
        {
            error = "No network: cannot reach " + url;
            responseHeaders = new Dictionary<string, string>();
        }

        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; }
    }
}

// Stand-in for the Appodeal ad SDK (not the SDK itself): it shows no ad. An ad type is loaded only
// when a test marks it so; show answers whether it was loaded and records what was shown.
using System.Collections.Generic;

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public static readonly HashSet<int> loaded = new HashSet<int>();
        public static readonly List<int> shown = new List<int>();
        public static readonly List<int> hidden = new List<int>();
        public static string key;

        public static void disableLocationPermissionCheck() { }

        public static void initialize(string appKey) => key = appKey;

        public static bool isLoaded(int adType) => loaded.Contains(adType);

        public static bool show(int adType)
        {
            if (!isLoaded(adType)) return false;
            shown.Add(adType);
            return true;
        }

        public static void hide(int adType) => hidden.Add(adType);
    }
}

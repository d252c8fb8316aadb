// Stand-in for the Appodeal Unity plugin and its ad network, which can't be had here: it remembers
// the ad types it was set up for and, asked to show one, prints a line instead of showing an ad.
namespace AppodealAds.Unity.Common
{
    public interface IAppodealAdsClient
    {
        void disableLocationPermissionCheck();
        void initialize(string appKey, int adTypes);
        bool isLoaded(int adTypes);
        bool show(int adTypes);
    }
}

namespace AppodealAds.Unity.Android
{
    using System;
    using AppodealAds.Unity.Common;

    public class AndroidAppodealClient : IAppodealAdsClient
    {
        int initializedTypes;

        public void disableLocationPermissionCheck() { }

        /// <summary>The app key is not checked.</summary>
        public void initialize(string appKey, int adTypes)
        {
            initializedTypes |= adTypes;
        }

        public bool isLoaded(int adTypes)
        {
            return (initializedTypes & adTypes) == adTypes;
        }

        public bool show(int adTypes)
        {
            Console.WriteLine("Ad network stand-in: an interstitial ad was shown");
            return true;
        }
    }
}

namespace AppodealAds.Unity.Api
{
    using AppodealAds.Unity.Common;

    public class Appodeal
    {
        public const int INTERSTITIAL = 1;

        static IAppodealAdsClient client;

        static IAppodealAdsClient getInstance()
        {
            return client ?? (client = AppodealAdsClientFactory.GetAppodealAdsClient());
        }

        public static void disableLocationPermissionCheck()
        {
            getInstance().disableLocationPermissionCheck();
        }

        public static void initialize(string appKey, int adTypes)
        {
            getInstance().initialize(appKey, adTypes);
        }

        public static bool isLoaded(int adTypes)
        {
            return getInstance().isLoaded(adTypes);
        }

        public static bool show(int adTypes)
        {
            return getInstance().show(adTypes);
        }
    }
}

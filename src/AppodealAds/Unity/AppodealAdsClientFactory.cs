/*
 * Supplies the ads client; each call builds a new Android client, with no platform check.
 */
namespace AppodealAds.Unity {
    using AppodealAds.Unity.Android;
    using AppodealAds.Unity.Common;
    internal class AppodealAdsClientFactory {
        internal static IAppodealAdsClient GetAppodealAdsClient() {
            return new AndroidAppodealClient();
        }
    }
}

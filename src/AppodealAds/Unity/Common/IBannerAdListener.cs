/*
 * Callbacks for banner load, load failure, display and click events.
 */
namespace AppodealAds.Unity.Common
{
	public interface IBannerAdListener
	{
		void onBannerLoaded(bool isPrecache);

		void onBannerFailedToLoad();

		void onBannerShown();

		void onBannerClicked();
	}
}

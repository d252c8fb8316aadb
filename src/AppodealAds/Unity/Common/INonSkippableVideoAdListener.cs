/*
 * Callbacks for non-skippable video load, load failure, display, finish and close events.
 */
namespace AppodealAds.Unity.Common
{
	public interface INonSkippableVideoAdListener
	{
		void onNonSkippableVideoLoaded();

		void onNonSkippableVideoFailedToLoad();

		void onNonSkippableVideoShown();

		void onNonSkippableVideoFinished();

		void onNonSkippableVideoClosed(bool finished);
	}
}

/*
 * Shows Appodeal ads only when MainBehaviour.reclame is enabled. Init starts the SDK with key,
 * Show picks an ad type to display, and Hide removes the banner type.
 */
using UnityEngine;

public class ReclameBehaviour : MonoBehaviour {
    const int BannerAd = 8;
    const int FullscreenAd = 2;

    public string key;
    bool init = false;

    int lastType = 0;

    public bool video = false;

    public void Init()
    {
        if (!Main.behaviour.reclame)
            return;
        AppodealAds.Unity.Api.Appodeal.disableLocationPermissionCheck();
        AppodealAds.Unity.Api.Appodeal.initialize(key);
        init = true;
        Debug.Log("Reclame initialized!");
    }

    public void Show()
    {
        if (!init)
            return;
        bool result = false;

        // With video on, the types alternate: after a shown banner, the next call skips it and
        // tries fullscreen. With video off, it always tries the banner and records it as the last
        // type shown.
        if (lastType != BannerAd || !video)
        {
            if (AppodealAds.Unity.Api.Appodeal.isLoaded(BannerAd))
                result = AppodealAds.Unity.Api.Appodeal.show(BannerAd);
        }

        if (result || !video)
            lastType = BannerAd;
        else
        {
            if (AppodealAds.Unity.Api.Appodeal.isLoaded(FullscreenAd))
                result = AppodealAds.Unity.Api.Appodeal.show(FullscreenAd);
            if (result)
                lastType = FullscreenAd;
        }
    }

    public void Hide()
    {
        if (!init)
            return;
        AppodealAds.Unity.Api.Appodeal.hide(BannerAd);
    }
}

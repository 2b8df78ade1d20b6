/*
 * An ad loader contract: LoadAd takes a request, and two events report a load failure or a loaded
 * custom native template ad.
 */
using System;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{

    public interface IAdLoaderClient
    {
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        void LoadAd(AdRequest request);
    }
}

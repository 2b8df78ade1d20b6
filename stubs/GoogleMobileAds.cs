// Stand-in for the mobile ads SDK's GoogleMobileAds.Api types that src/GoogleMobileAds/Common names; not the SDK's code.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }
}

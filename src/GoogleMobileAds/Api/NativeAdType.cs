using UnityEngine;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Represents the format of a particular Native Ad.
    /// </summary>
    public enum NativeAdType
    {
        /// <summary>
        /// Specifies that a client builds their own native ad UX.
        /// </summary>
        CustomTemplate
    }
}

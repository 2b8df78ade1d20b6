using UnityEngine;

public static class VibrateHelper
{
    /// <summary>
    /// Handheld.Vibrate has no duration, so ms is not used.
    /// </summary>
    public static void Vibrate(long ms)
    {
        if (DataModel.Instance.isVibrateOn)
        {
            Handheld.Vibrate();
        }
    }
}

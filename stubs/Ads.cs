// Stand-in for the game's ad and billing service: shows nothing, and a reward video answers unpaid unless a test set a reward.
using System.Collections;
using UnityEngine;

public static class Ads
{
    public enum AdsType
    {
        banner,
        interstitial,
        rewardVideo,
    }

    public delegate void AdsFinished(AdsType type, string argType = null, double argAmount = 0);

    public static AdsFinished OnAdsFinished;

    class Runner : MonoBehaviour
    {
    }

    static Runner runner;
    static string rewardType;
    static double rewardAmount;

    public static void SetReward(string type, double amount)
    {
        rewardType = type;
        rewardAmount = amount;
    }

    public static void RequestAds(AdsType type)
    {
        Debug.Log("Ads: request " + type);
    }

    public static void ShowAds(AdsType type)
    {
        Debug.Log("Ads: show " + type);
        if (type != AdsType.rewardVideo)
        {
            return;
        }
        if (runner == null)
        {
            runner = new GameObject("Ads").AddComponent<Runner>();
        }
        runner.StartCoroutine(Finish(rewardType, rewardAmount));
        rewardType = null;
        rewardAmount = 0;
    }

    static IEnumerator Finish(string type, double amount)
    {
        yield return null;
        if (OnAdsFinished != null)
        {
            OnAdsFinished(AdsType.rewardVideo, type, amount);
        }
    }
}

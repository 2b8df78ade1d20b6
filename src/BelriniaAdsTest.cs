/*
 * Exercises the ad manager singleton from a scene and logs what happens. Start initializes the
 * manager and subscribes four ad events, and each handler appends its event name to a UI Text. The
 * public Show and Close methods write their own name to the same Text before calling the manager,
 * so the Text shows requests and callbacks in the order they happened. OnDestroy removes the
 * handlers that Start added.
 */
using UnityEngine;
using UnityEngine.UI;

public class BelriniaAdsTest : MonoBehaviour
{
    /// <summary>
    /// Append-only log; it must be assigned in the Inspector, or every handler and Show/Close
    /// method throws on access.
    /// </summary>
    public Text text;
    // Use this for initialization
    void Start()
    {
        // Init runs before the handlers are attached, so an event raised synchronously inside Init
        // is not logged.
        BelriniaAdsMgr.Instance.Init("1");

        // OnDestroy removes these handlers, so the singleton holds no destroyed component.
        BelriniaAdsMgr.Instance.OnAdRewarded += Instance_OnAdRewarded;
        BelriniaAdsMgr.Instance.OnIconAdClosed += Instance_OnIconAdClosed;
        BelriniaAdsMgr.Instance.OnInsertAdClosed += Instance_OnInsertAdClosed;
        BelriniaAdsMgr.Instance.OnRewardAdClosed += Instance_OnRewardAdClosed;
    }

    void OnDestroy()
    {
        BelriniaAdsMgr.Instance.OnAdRewarded -= Instance_OnAdRewarded;
        BelriniaAdsMgr.Instance.OnIconAdClosed -= Instance_OnIconAdClosed;
        BelriniaAdsMgr.Instance.OnInsertAdClosed -= Instance_OnInsertAdClosed;
        BelriniaAdsMgr.Instance.OnRewardAdClosed -= Instance_OnRewardAdClosed;
    }

    private void Instance_OnAdRewarded(object sender, System.EventArgs e)
    {
        text.text += "OnAdRewarde\n";
    }

    private void Instance_OnRewardAdClosed(object sender, System.EventArgs e)
    {
        text.text += "OnRewardAdClosed\n";

    }

    private void Instance_OnInsertAdClosed(object sender, System.EventArgs e)
    {
        text.text += "OnInsertAdClosed\n";

    }

    private void Instance_OnIconAdClosed(object sender, System.EventArgs e)
    {
        text.text += "OnIconAdClosed\n";

    }

    public void ShowIcon()
    {
        text.text += "ShowIcon\n";
        BelriniaAdsMgr.Instance.ShowIcon(BelriniaAdsIconPosition.TopRight);
    }
    public void ShowInsert()
    {
        text.text += "ShowInsert\n";

        BelriniaAdsMgr.Instance.ShowInsert();
    }
    public void ShowReward()
    {
        text.text += "ShowReward\n";

        BelriniaAdsMgr.Instance.ShowReward();
    }
    public void CloseIcon()
    {
        text.text += "CloseIcon\n";

        BelriniaAdsMgr.Instance.CloseIcon();
    }
    public void CloseInsert()
    {
        text.text += "CloseInsert\n";

        BelriniaAdsMgr.Instance.CloseInsert();
    }
    public void CloseReward()
    {
        text.text += "CloseReward\n";

        BelriniaAdsMgr.Instance.CloseReward();
    }
    /// <summary>
    /// Unity calls this only when the GameObject has a Collider; LogError makes each click show as
    /// an error in the Console.
    /// </summary>
    void OnMouseDown()
    {
        Debug.LogError("Down");
    }
}

/*
 * Shows a matching panel with a filling progress bar and a random tip, then hides it either when
 * OnMatched is called or when the timeout elapses, in which case the stored callback runs.
 * StartMatch must come first, since it sets the start time and schedules the delayed stop.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageMatching :MonoBehaviour
{
    public GameObject bkConver;
    public GameObject Match;
    public Image MatchProgress;
    public Text MatchText;
    public Text TipText;
    public string[] tips;

    private float startTime;
    private Common.CallFun matchTimeOutCall;

    private void Update()
    {
        // The bar fills over three seconds whatever timeOut is; for example, 1.5 s after
        // StartMatch the fill is 0.5.
        UpdateMatchPro((Time.time - startTime) / 3);
    }
    private void UpdateMatchPro(float v)
    {
        MatchProgress.fillAmount = v;
    }
    public void StartMatch(float timeOut, Common.CallFun timeOutCall)
    {
        gameObject.SetActive(true);
        bkConver.SetActive(true);
        Match.SetActive(true);

        MatchProgress.fillAmount = 0;
        startTime = Time.time;
        MatchText.text = "Matching...";

        matchTimeOutCall = timeOutCall;
        // The string must match the method name exactly, since OnMatched cancels it by the same
        // name.
        Invoke("StopMatch", timeOut);

        // tips must hold at least one entry, because Random.Range(0, 0) gives 0 and tips[0] would
        // be out of range.
        TipText.text = "Tip: " + tips[Random.Range(0,tips.Length)];
    }

    private void StopMatch()
    {
        gameObject.SetActive(false);

        if (null != matchTimeOutCall)
        {
            matchTimeOutCall();
        }
    }
    public void OnMatched()
    {
        CancelInvoke("StopMatch");
        gameObject.SetActive(false);
    }
}

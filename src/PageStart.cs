/*
 * Drives the start screen: choosing a character through the scroll list, unlocking locked ones by
 * watching rewarded ads, entering a player name, a talk bubble, the vibration and audio toggles,
 * and a matching panel. When the scroll controller centers an item, its SelectIndex event calls
 * OnCenter. OnCenter stores the index in curSelected and refreshes the 3D role, the talk text, the
 * unlock sound and the start or ads buttons. Settings live on DataModel, and UpdateSetting mirrors
 * them onto the buttons and the audio manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PageStart : MonoBehaviour
{
	public GameObject roleSelected;
	public Camera camera;
	public GameStartScene gameStartScene;
    public ScrollRectController scrollRectController;
    public ScrollRectCenterProxy scrollRectCenterProxy;
	public Image start_image;
	public Button start_Btn;
	public Button ads_Btn;


    public Button btn_privacy;
    public Button btn_vibrate;
    public Button btn_voice;
	public GameObject btn_openTalk;
	public GameObject btn_closeTalk;
    public GameObject talkImage;
    public Text talkerName;
    public Text talkText;
    
	public InputField input;
	public Animator inputErrAnim;

    public Material gray;
    /// <summary>
    /// Start fills this from gray so that ScrollItem instances, which hold no reference to this
    /// page, can gray out locked entries.
    /// </summary>
    public static Material StaticGrayShader;
	
	public RectTransform buttonLeft;
	public RectTransform buttonRight;

	public Text btn_ads_curNum_text;
	public Text btn_ads_needNum_text;

	public Color canUnlockColor;

    private int curSelected = -1;
	private int lastSelectedUnlocked;

	/// <summary>
	/// Viewport x of the last touch or drag sample, from 0 at the left of the screen to 1 at the
	/// right.
	/// </summary>
	private float lastMovePos = -1;

	public GameObject Match;
	public Text MatchText;
	public Text TipText;
	public string[] tips;

	public string fb_url;
	public string privacy_url;

	// Use this for initialization
	void Start ()
	{
        // Every item that the scroll list centers is routed here, which makes curSelected follow
        // the list.
        scrollRectController.SelectIndex += OnCenter;
        StaticGrayShader = gray;
        UpdateSetting();
	}

	public void Open()
	{
		gameObject.SetActive(true);
		ads_Btn.gameObject.SetActive(true);
		start_Btn.gameObject.SetActive(true);
		input.gameObject.SetActive(true);

		Match.SetActive(false);

		Ads.ShowAds(Ads.AdsType.banner);
		Ads.RequestAds(Ads.AdsType.interstitial);
		Ads.RequestAds(Ads.AdsType.rewardVideo);

		AudioMgr.Instance.PlayBgm();
	}

	private void OnEnable()
	{
		talkImage.SetActive(false);
		inputErrAnim.enabled = false;

		input.text = DataModel.Instance.curName;
		
		// Centering on the saved skin happens 0.1 s after enabling, not in the same frame.
		StartCoroutine(UpdateCenterIdx());
		
	}

	IEnumerator UpdateCenterIdx()
	{
		yield return new WaitForSeconds(0.1f);
		scrollRectController.OnCenter(DataModel.Instance.curSkinId);
	}

	public void OnCenter(int idx)
	{
		curSelected = idx;
		gameStartScene.ChangeRole(curSelected);
		ShowTalk();
		PlayUnlock();
		UpdateUI();
	}

	private void UpdateUI()
	{
		// A locked character shows the grayed start image and the ads button with watched and
		// needed counts. For example, 2 of 3 shows the count in white, and 3 of 3 shows it in
		// canUnlockColor, because UnLockUseAds then unlocks on the next press.
		if (DataModel.Instance.isCarUnlock(curSelected))
		{
			lastSelectedUnlocked = curSelected;
			start_image.material = null;
			start_Btn.gameObject.SetActive(true);
			ads_Btn.gameObject.SetActive(false);
		}
		else
		{
			start_image.material = gray;
			start_Btn.gameObject.SetActive(false);
			ads_Btn.gameObject.SetActive(true);


			int curNum = DataModel.Instance.WatchVideoCount(curSelected);
			int needNum = DataModel.Instance.GetActorCfg(curSelected).ads;
			btn_ads_curNum_text.text = curNum.ToString();
			btn_ads_needNum_text.text = needNum.ToString();
			if (curNum >= needNum)
			{
				btn_ads_curNum_text.color = canUnlockColor;
			}
			else
			{
				btn_ads_curNum_text.color = Color.white;
			}

		}
	}
	
	public void SelectIdxForward()
	{
		// Index 0 has nothing before it, so the request is dropped.
		if (curSelected == 0)
			return;
        scrollRectCenterProxy.SetUpdateItemCenter(curSelected-1);
	}
	public void SelectIdxBehind()
	{
        scrollRectCenterProxy.SetUpdateItemCenter(curSelected + 1);
	}

	public void OnTouch()
	{
		// Every touch seeds the drag, so a new drag starts from where it is touched and not from
		// where the last one ended.
		lastMovePos = Camera.main.ScreenToViewportPoint(Input.mousePosition).x;
	}

	public void OnDrag()
	{
		Vector3 pos = Camera.main.ScreenToViewportPoint(Input.mousePosition);
		// The delta is positive when the pointer moves left. Moving a hundredth of the screen
		// width left gives 0.01 * 1000 = 10 for RotateLook.
		float delta = lastMovePos - pos.x;
		gameStartScene.RotateLook(delta * 1000);
		lastMovePos = pos.x;
	}

	public void ShowTalk()
	{
		ActorCfg cfg = DataModel.Instance.GetActorCfg(curSelected);
        talkerName.text = cfg.name;
        talkText.text = cfg.talk;

        talkImage.SetActive(true);
		btn_openTalk.SetActive(false);
		btn_closeTalk.SetActive(true);
    }

	public void CloseTalk()
	{
		talkImage.SetActive(false);
		btn_openTalk.SetActive(true);
		btn_closeTalk.SetActive(false);
    }


    public void StartGame()
	{
		// A name made only of whitespace counts as empty, yet a valid name is stored untrimmed,
		// since input.text and not the trimmed copy is saved.
		if (string.IsNullOrEmpty(input.text.Trim()))
		{
			input.gameObject.SetActive(false);
			input.gameObject.SetActive(true);
			inputErrAnim.enabled = true;
			return;
		}

		DataModel.Instance.curName = input.text;
		RoomMgr.Instance.Login();
	}

	public void UnLockUseAds()
	{
		if (DataModel.Instance.isCarUnlock(curSelected))
			return;
		
		ActorCfg actorCfg = DataModel.Instance.GetActorCfg(curSelected);

		// There are three paths: enough views unlocks at once, the editor counts a view without
		// showing an ad, and otherwise a rewarded video is shown, with its result arriving in
		// OnAdsFinish.
		if(DataModel.Instance.WatchVideoCount(curSelected) >= actorCfg.ads)
		{
			DataModel.Instance.SetUnlockCar(curSelected);
			scrollRectController.OnCenter(curSelected);
			
			PlayUnlock();
		}
		else if (Application.isEditor)
		{
			DataModel.Instance.WatchVideo(curSelected);
			Invoke("UpdateUI", 0.1f);
		}
		else
		{
			Ads.ShowAds(Ads.AdsType.rewardVideo);
			// The handler is assigned, not added, so it replaces any other OnAdsFinished handler.
			Ads.OnAdsFinished = OnAdsFinish;
		}
		

	}
	
	/// <summary>
	/// The view is credited to curSelected as it stands when the ad finishes, not to the character
	/// selected when the ad was requested.
	/// </summary>
	void OnAdsFinish(Ads.AdsType _type, string argType = null, double argAmount = 0)
	{
		if (_type == Ads.AdsType.rewardVideo)
		{
			// A reward type means the ad paid out and is counted; either way the UI is refreshed.
			if (argType != null)
			{
				DataModel.Instance.WatchVideo(curSelected);
				Invoke("UpdateUI", 0.1f);
			}
			else
			{
				Invoke("UpdateUI", 0.1f);
			}
		}
	}

	private void PlayUnlock()
	{
		AudioMgr.Instance.PlayUnlock();
	}

	public void OpenFB()
	{
		Application.OpenURL(fb_url);
	}

    public void UpdateSetting()
    {
        if (DataModel.Instance.isVibrateOn)
        {
            // Child 2 is a marker that is shown while the setting is off, and child 1 holds the
            // label, so this depends on the button's child order.
            btn_vibrate.transform.GetChild(2).gameObject.SetActive(false);
            btn_vibrate.transform.GetChild(1).GetComponent<Text>().text = "Vibrations\nOn";
        }
        else
        {
            btn_vibrate.transform.GetChild(2).gameObject.SetActive(true);
            btn_vibrate.transform.GetChild(1).GetComponent<Text>().text = "Vibrations\nOff";
        }

        if (DataModel.Instance.isAudioOn)
        {
            btn_voice.transform.GetChild(2).gameObject.SetActive(false);
            btn_voice.transform.GetChild(1).GetComponent<Text>().text = "Audio\nOn";
			// The audio manager is switched here too, so the call from Start applies the saved
			// audio state when the page starts.
			AudioMgr.Instance.On();
        }
        else
        {
            btn_voice.transform.GetChild(2).gameObject.SetActive(true);
            btn_voice.transform.GetChild(1).GetComponent<Text>().text = "Audio\nOff";
			AudioMgr.Instance.Off();
        }
    }

    public void OnBtn_Privacy()
    {
        Application.OpenURL(privacy_url);
    }

    public void OnBtn_Vibrate()
    {
        // Each press flips the stored flag, then redraws the buttons from it.
        DataModel.Instance.isVibrateOn = !DataModel.Instance.isVibrateOn;
        UpdateSetting();
    }

    public void OnBtn_Voicce()
    {
        DataModel.Instance.isAudioOn = !DataModel.Instance.isAudioOn;
        UpdateSetting();
    }

	/// <summary>
	/// Hides the start, ads and name controls and shows the matching panel with a random tip; tips
	/// must not be empty.
	/// </summary>
	public void StartMatch()
	{
		ads_Btn.gameObject.SetActive(false);
		start_Btn.gameObject.SetActive(false);
		input.gameObject.SetActive(false);

		Match.SetActive(true);
		MatchText.text = "Matching...";
		TipText.text = "Tip: " + tips[Random.Range(0, tips.Length)];
	}
}

/*
 * Drives an on-screen advert overlay made of two parts: a small draggable icon advert and a
 * full-screen advert, each showing either a video or a still texture. Start runs Init, which picks
 * the orientation, render textures and button and drag handlers, so it must run before any Play
 * method. The public Play methods set up content and store timings. Update then counts down a
 * small timer table used to reveal close buttons, pulls the icon back inside the canvas and runs
 * the full-screen countdown. Closing raises the AdsEvent callbacks, and for reward ads it raises
 * OnReward only once the countdown has reached zero. Other audio is muted while a full-screen
 * advert shows and restored on close.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Video;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BelriniaAdsUI : MonoBehaviour {

    /// <summary>
    /// Every AdsEvent below is checked for null before it is invoked, so an unassigned event is
    /// simply skipped.
    /// </summary>
    public delegate void AdsEvent();

    public AdsEvent OnIconGoto;

    public AdsEvent OnFullScreenGoto;

    public AdsEvent OnReward;

    public AdsEvent OnIconClose;

    public AdsEvent OnInsertClose;

    public AdsEvent OnRewardClose;

    public AdsEvent OnUpdate;

    /// <summary>
    /// Portrait reference resolution for the CanvasScaler; Init swaps width and height in
    /// landscape.
    /// </summary>
    public int ScreenSizeWidth = 720;

    public int ScreenSizeHight = 1280;

    public Vector2 iconSize = new Vector2(200, 200);

    public Canvas canvas;

    public RawImage iconImage;

    public VideoPlayer iconVideoPlayer;

    public RawImage fullScreenImageNode;

    public RawImage fullScreenImageH;

    public RawImage fullScreenImageW;

    /// <summary>
    /// Chosen in Init from fullScreenImageH or fullScreenImageW by orientation; every full-screen
    /// method works through this field, so it is null until Init has run.
    /// </summary>
    private RawImage fullScreenImage;

    public VideoPlayer fullScreenVideoPlayer;

    private AudioSource audioIco;

    private AudioSource audioFull;

    public Button icoBtn;
    public Button fullScreenBtn;
    public Button icoBtnClose;
    public Button fullScreenCloseBtn;

    public Text fullScreenLeftText;


    public GameObject CloseWnd;
    public Button CloseWnd_Close;
    public Button CloseWnd_Continue;

    private Vector2 lastIconPos = new Vector2();
    /// <summary>
    /// True between BeginDrag and EndDrag; it blocks the click handler and stops Update from
    /// pulling the icon back inside the canvas.
    /// </summary>
    private bool dragIcon = false;

    // 全屏弹窗
    private bool isShowFullScreenPlaying = false;
    /// <summary>
    /// Seconds until the full-screen close button appears; for video it is used only when
    /// preparation completes.
    /// </summary>
    private float delayTimeFullScreen;
    /// <summary>
    /// Seconds left on the full-screen countdown; reward ads only pay out once this is zero or
    /// below.
    /// </summary>
    private float leftTimeFullScreen;

    private bool isIconPlaying = false;
    private float delayTimeIcon;
    private float leftTimeIcon;

    // 协同程序
    private List<int> coroutineFullScreen = new List<int>();
    private List<int> coroutineIcon = new List<int>();
    private int coroutineListIdx = 0;
    /// <summary>
    /// Timer table: id maps to remaining seconds and the callback, counted down in Update.
    /// </summary>
    private Dictionary<int, KeyValuePair<float, CallBack>> coroutineList = new Dictionary<int, KeyValuePair<float, CallBack>>();

    private Font font;
    private bool isReward = false;

    /// <summary>
    /// Original volumes of sources muted by PauseGameAudio, restored and emptied by
    /// ResumeGameAudio.
    /// </summary>
    private Dictionary<AudioSource, float> pausedAudioVolumes = new Dictionary<AudioSource, float>();

    private void Start() {
        Init();
    }

    private void Init() {
        dragIcon = false;
        isShowFullScreenPlaying = false;
        isIconPlaying = false;

        CloseWnd.SetActive(false);

        // 分辨率相关
        CanvasScaler canvasScaler = canvas.GetComponent<CanvasScaler>();

        // Portrait when the screen is taller than wide; landscape (and square) swaps the reference
        // resolution and uses the wide image.
        if (Screen.width < Screen.height) {
            canvasScaler.referenceResolution = new Vector2(ScreenSizeWidth, ScreenSizeHight);
            // 全屏播放
            fullScreenImage = fullScreenImageH;
        } else {
            canvasScaler.referenceResolution = new Vector2(ScreenSizeHight, ScreenSizeWidth);
            // 全屏播放
            fullScreenImage = fullScreenImageW;
        }

        fullScreenImage.gameObject.SetActive(true);
        
        // 图标广告
        iconVideoPlayer.targetTexture = new RenderTexture((int)iconSize.x, (int)iconSize.y, 24);
        iconVideoPlayer.prepareCompleted += onIconVideoPrepare;

        icoBtn.onClick.AddListener(iconAdsTouch);
        // 图标拖拽
        
        var trigger = icoBtn.gameObject.GetComponent<EventTrigger>();

        var ent = new EventTrigger.Entry();
        ent.eventID = EventTriggerType.BeginDrag;
        ent.callback.AddListener((data) => { iconAdsBeginDrag((PointerEventData)data); });
        trigger.triggers.Add(ent);

        ent = new EventTrigger.Entry();
        ent.eventID = EventTriggerType.Drag;
        ent.callback.AddListener((data) => { iconAdsDrag((PointerEventData)data); });
        trigger.triggers.Add(ent);

        ent = new EventTrigger.Entry();
        ent.eventID = EventTriggerType.EndDrag;
        ent.callback.AddListener((data) => { iconAdsEndDrag((PointerEventData)data); });
        trigger.triggers.Add(ent);

        icoBtnClose.onClick.AddListener(IconClose);

        // 全屏广告
        fullScreenVideoPlayer.targetTexture = new RenderTexture((int)canvasScaler.referenceResolution.x, (int)canvasScaler.referenceResolution.y, 24);
        fullScreenVideoPlayer.prepareCompleted += onFullScreenVideoPrepare;

        // On Android the video sound goes directly to a new AudioSource on the full-screen node;
        // other platforms use AudioSource mode with one track.
        if (Application.platform == RuntimePlatform.Android) {
            audioFull = fullScreenImageNode.gameObject.AddComponent<AudioSource>();
            audioFull.playOnAwake = false;
            fullScreenVideoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
            fullScreenVideoPlayer.controlledAudioTrackCount = 1;
            fullScreenVideoPlayer.SetTargetAudioSource(0, audioFull);
        } else {
            fullScreenVideoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            fullScreenVideoPlayer.controlledAudioTrackCount = 1;
        }

        fullScreenBtn.onClick.AddListener(fullScreenAdsTouch);

        // The close button passes checkTime true, so a reward ad with time left asks for
        // confirmation instead of closing.
        fullScreenCloseBtn.onClick.AddListener(() => { FullScreenClose(true); });

        // 跳出对话框
        CloseWnd_Close.onClick.AddListener(() => {
            // Closing from the dialog skips the time check; with the countdown still above zero,
            // FullScreenClose raises no OnReward.
            CloseWnd.SetActive(false);
            FullScreenClose(false);
        });

        CloseWnd_Continue.onClick.AddListener(() => {
            // Restores the flag cleared when the dialog opened, so Update resumes the countdown.
            isShowFullScreenPlaying = true;
            CloseWnd.SetActive(false);
        });
    }

    private void fullScreenAdsTouch() {
        Debug.LogError("fullScreenAdsTouch");

        if (OnFullScreenGoto != null) {
            OnFullScreenGoto();
        }
    }

    private void iconAdsTouch() {
        // 拖拽也会触发
        if (dragIcon) {
            return;
        }
        Debug.LogError("iconAdsTouch");
        if (OnIconGoto != null) {
            OnIconGoto();
        }
    }

    private void iconAdsBeginDrag(PointerEventData data) {
        dragIcon = true;
        lastIconPos = data.position;
    }
    private void iconAdsDrag(PointerEventData data) {
        // The pointer's pixel delta since the last event is added to the world position, not to
        // anchoredPosition.
        Vector2 delta = (data.position - lastIconPos);
        lastIconPos = data.position;
        iconImage.transform.position += new Vector3(delta.x, delta.y, 0);

    }
    private void iconAdsEndDrag(PointerEventData data) {
        dragIcon = false;
    }

    public void IconClose() {
        iconImage.gameObject.SetActive(false);

        iconVideoPlayer.Stop();
        isIconPlaying = false;

        if (OnIconClose != null) {
            OnIconClose();
        }
    }

    public void FullScreenClose(bool checkTime = false) {
        // Reward ad with time remaining: the countdown is paused by clearing the flag and the
        // confirm window is shown instead of closing.
        if (checkTime && isReward && leftTimeFullScreen > 0) {
            isShowFullScreenPlaying = false;
            CloseWnd.SetActive(true);
        } else {
            fullScreenImageNode.gameObject.SetActive(false);
            fullScreenVideoPlayer.Stop();
            isShowFullScreenPlaying = false;

            ResumeGameAudio();

            // Reward ads raise OnReward only when the countdown finished, then always
            // OnRewardClose; other ads raise OnInsertClose.
            if (isReward) {
                if (leftTimeFullScreen <= 0 && OnReward != null) {
                    OnReward();
                }

                if (OnRewardClose != null) {
                    OnRewardClose();
                }
            } else if (OnInsertClose != null) {
                OnInsertClose();
            }
        }
    }

    private void onIconVideoPrepare(VideoPlayer v) {
        // The image was black while preparing; white shows the video texture unchanged.
        iconImage.color = Color.white;

        v.Play();
        isIconPlaying = true;

        // Two timers may both reveal the close button. With showTime 10 and canCloseTime 3 it
        // appears at 3 s, and the 10 s timer sets it active again. A negative canCloseTime leaves
        // only the showTime timer.
        if (leftTimeIcon > 0) {
            int coroutine = DelayCall(leftTimeIcon, () => {
                icoBtnClose.gameObject.SetActive(true);
            });
            coroutineIcon.Add(coroutine);
        }

        // Hidden after scheduling, which is fine because timers fire only in Update.
        icoBtnClose.gameObject.SetActive(false);
        if (delayTimeIcon >= 0) {
            int coroutine = DelayCall(delayTimeIcon, () => {
                icoBtnClose.gameObject.SetActive(true);
            });
            coroutineIcon.Add(coroutine);
        }

    }

    private void onFullScreenVideoPrepare(VideoPlayer v) {
        fullScreenImage.color = Color.white;

        v.Play();
        // Setting this starts the countdown in Update only now that the video is actually playing.
        isShowFullScreenPlaying = true;

        if (delayTimeFullScreen >= 0) {
            int coroutine = DelayCall(delayTimeFullScreen, () => {
                fullScreenCloseBtn.gameObject.SetActive(true);
            });
            coroutineFullScreen.Add(coroutine);
        }

    }

    public void SetIconPosition(BelriniaAdsIconPosition position) {
        // Each case anchors the icon to a screen edge or corner and offsets it by half the icon
        // size inward. TopRight with a 200x200 icon gives anchor (1,1) and anchoredPosition
        // (-100,-100).
        var imageTransform = iconImage.GetComponent<RectTransform>();

        switch (position) {
            case BelriniaAdsIconPosition.Top:
                imageTransform.anchorMin = imageTransform.anchorMax = new Vector2(0.5f, 1);
                imageTransform.anchoredPosition = new Vector2(0, -iconSize.y / 2);
                break;
            case BelriniaAdsIconPosition.Bottom:
                imageTransform.anchorMin = imageTransform.anchorMax = new Vector2(0.5f, 0f);
                imageTransform.anchoredPosition = new Vector2(0, iconSize.y / 2);
                break;
            case BelriniaAdsIconPosition.Left:
                imageTransform.anchorMin = imageTransform.anchorMax = new Vector2(0f, 0.5f);
                imageTransform.anchoredPosition = new Vector2(iconSize.x / 2, 0);
                break;
            case BelriniaAdsIconPosition.Right:
                imageTransform.anchorMin = imageTransform.anchorMax = new Vector2(1f, 0.5f);
                imageTransform.anchoredPosition = new Vector2(-iconSize.x / 2, 0);
                break;
            case BelriniaAdsIconPosition.TopLeft:
                imageTransform.anchorMin = imageTransform.anchorMax = new Vector2(0f, 1f);
                imageTransform.anchoredPosition = new Vector2(iconSize.x / 2, -iconSize.y / 2);
                break;
            case BelriniaAdsIconPosition.TopRight:
                imageTransform.anchorMin = imageTransform.anchorMax = new Vector2(1, 1f);
                imageTransform.anchoredPosition = -iconSize / 2;
                break;
            case BelriniaAdsIconPosition.BottomLeft:
                imageTransform.anchorMin = imageTransform.anchorMax = new Vector2(0f, 0f);
                imageTransform.anchoredPosition = iconSize / 2;
                break;
            case BelriniaAdsIconPosition.BottomRight:
                imageTransform.anchorMin = imageTransform.anchorMax = new Vector2(1, 0f);
                imageTransform.anchoredPosition = new Vector2(-iconSize.x / 2, iconSize.y / 2);
                break;
        }

    }

    public void PlayIconVideo(string url, float showTime, float canCloseTime) {
        // Cancels timers left from the previous icon advert so they cannot reveal the new close
        // button early.
        StopDelay(coroutineIcon);


        // A texture from PlayIconImage is destroyed before replacement; the shared render texture
        // is kept for reuse.
        if (iconImage.texture != null && !(iconImage.texture is RenderTexture)) {
            Destroy(iconImage.texture);
        }

        iconImage.texture = iconVideoPlayer.targetTexture;
        iconImage.gameObject.SetActive(true);
        iconVideoPlayer.url = url;
        iconVideoPlayer.Prepare();

        // Black until onIconVideoPrepare runs; the timings are stored here and scheduled there.
        iconImage.color = Color.black;
        leftTimeIcon = showTime;
        delayTimeIcon = canCloseTime;
    }

    public void PlayIconImage(Texture2D texture, float showTime, float canCloseTime) {
        StopDelay(coroutineIcon);

        if (iconImage.texture != null && !(iconImage.texture is RenderTexture)) {
            Destroy(iconImage.texture);
        }

        iconImage.gameObject.SetActive(true);
        iconImage.texture = texture;

        iconImage.color = Color.white;
        // A still image is shown at once, so its close timers start here rather than after
        // preparation.
        isIconPlaying = true;

        leftTimeIcon = showTime;
        delayTimeIcon = canCloseTime;

        if (leftTimeIcon > 0) {
            int coroutine = DelayCall(leftTimeIcon, () => {
                icoBtnClose.gameObject.SetActive(true);
            });
            coroutineIcon.Add(coroutine);
        }

        icoBtnClose.gameObject.SetActive(false);
        if (delayTimeIcon >= 0) {
            int coroutine = DelayCall(delayTimeIcon, () => {
                icoBtnClose.gameObject.SetActive(true);
            });
            coroutineIcon.Add(coroutine);
        }
    }

    public void PlayFullScreenVideo(string url, float showTime, float canCloseTime) {
        StopDelay(coroutineFullScreen);

        if (fullScreenImage.texture != null && !(fullScreenImage.texture is RenderTexture)) {
            Destroy(fullScreenImage.texture);
        }

        fullScreenImage.texture = fullScreenVideoPlayer.targetTexture;
        fullScreenVideoPlayer.url = url;
        fullScreenVideoPlayer.Prepare();

        fullScreenImage.color = Color.black;
        fullScreenImageNode.gameObject.SetActive(true);


        fullScreenLeftText.text = string.Empty;
        // The countdown and close delay are only overwritten by positive and non-negative values
        // respectively.
        if (showTime > 0) {
            leftTimeFullScreen = showTime;
        }

        fullScreenCloseBtn.gameObject.SetActive(false);
        if (canCloseTime >= 0) {
            delayTimeFullScreen = canCloseTime;
        }

        // Called last so volumes are saved while the advert is being shown.
        PauseGameAudio();
    }

    public void PlayFullScreenImage(Texture2D texture, float showTime, float canCloseTime) {
        StopDelay(coroutineFullScreen);

        if (fullScreenImage.texture != null && !(fullScreenImage.texture is RenderTexture)) {
            Destroy(fullScreenImage.texture);
        }

        fullScreenImage.color = Color.white;

        fullScreenImage.texture = texture;
        fullScreenImageNode.gameObject.SetActive(true);

        fullScreenLeftText.text = string.Empty;
        // The countdown starts immediately for images, unlike video which waits for preparation.
        isShowFullScreenPlaying = true;
        if (showTime > 0) {
            leftTimeFullScreen = showTime;
        }

        fullScreenCloseBtn.gameObject.SetActive(false);
        if (canCloseTime >= 0) {
            int coroutine = DelayCall(canCloseTime, () => {
                fullScreenCloseBtn.gameObject.SetActive(true);
            });
            coroutineFullScreen.Add(coroutine);
        }

        PauseGameAudio();
    }

    public void SetReward(bool flag) {
        isReward = flag;
    }


    public bool IsReward() {
        return isReward;
    }

    private void PauseGameAudio() {
        // Only enabled, playing sources other than the advert's own are muted. Calling
        // ResumeGameAudio first also empties the dictionary, so Add never meets a duplicate key.
        AudioSource[] audios = GameObject.FindObjectsOfType<AudioSource>();
        // Volumes saved by an earlier pause are restored first, so a second ad shown before the
        // first is closed saves the real volumes and not the muted 0.
        ResumeGameAudio();
        foreach (var audio in audios) {
            if (audio.enabled && audio.isPlaying && audio != audioIco && audio != audioFull) {
                pausedAudioVolumes.Add(audio, audio.volume);
                audio.volume = 0;
            }
        }
    }

    private void ResumeGameAudio() {
        foreach (var pair in pausedAudioVolumes) {
            pair.Key.volume = pair.Value;
        }
        pausedAudioVolumes.Clear();
    }

    private void Update() {
        // Timers use unscaled time, so they keep running when Time.timeScale is zero. A timer is
        // fired in the frame its remaining time drops to zero or below and is dropped from the
        // rebuilt table; the rest carry their reduced time. At 60 fps a 1.5 s timer fires after
        // about 90 frames.
        if (coroutineList.Count > 0) {
            var temp = new Dictionary<int, KeyValuePair<float, CallBack>>();
            foreach (var pair in coroutineList) {
                var time = pair.Value.Key - Time.unscaledDeltaTime;
                if (time <= 0) {
                    pair.Value.Value();
                } else {
                    temp.Add(pair.Key, new KeyValuePair<float, CallBack>(time, pair.Value.Value));
                }
            }
            coroutineList = temp;
        }

        // When not dragged, the icon is moved back toward the canvas at 200 units per second per
        // axis. With a 720-wide canvas and a 200-wide icon, x must stay within -260 to 260, so an
        // icon at -300 drifts right each frame until inside.
        if (!dragIcon) {
            var size = canvas.GetComponent<RectTransform>().sizeDelta;
            if (iconImage.transform.localPosition.x < -size.x / 2 + iconSize.x / 2) {
                iconImage.transform.localPosition = new Vector3(iconImage.transform.localPosition.x + Time.unscaledDeltaTime * 200, iconImage.transform.localPosition.y, 0);
            }
            if (iconImage.transform.localPosition.y < -size.y / 2 + iconSize.y / 2) {
                iconImage.transform.localPosition = new Vector3(iconImage.transform.localPosition.x, iconImage.transform.localPosition.y + Time.unscaledDeltaTime * 200, 0);
            }
            if (iconImage.transform.localPosition.x > size.x / 2 - iconSize.x / 2) {
                iconImage.transform.localPosition = new Vector3(iconImage.transform.localPosition.x - Time.unscaledDeltaTime * 200, iconImage.transform.localPosition.y, 0);
            }
            if (iconImage.transform.localPosition.y > size.y / 2 - iconSize.y / 2) {
                iconImage.transform.localPosition = new Vector3(iconImage.transform.localPosition.x, iconImage.transform.localPosition.y - Time.unscaledDeltaTime * 200, 0);
            }
        }

        if (isShowFullScreenPlaying) {
            // The display rounds up: 2.3 s left shows "3" and 0.4 s shows "1". At zero it shows
            // "OK", stops counting and reveals the close button.
            if (leftTimeFullScreen > 0) {
                fullScreenLeftText.text = ((int)leftTimeFullScreen + 1).ToString();
                leftTimeFullScreen -= Time.unscaledDeltaTime;
            } else {
                fullScreenLeftText.text = "OK";
                isShowFullScreenPlaying = false;
                fullScreenCloseBtn.gameObject.SetActive(true);
            }
        }

        // Raised after the timers, icon clamp and countdown, once per frame.
        if (OnUpdate != null) {
            OnUpdate();
        }
    }

    public delegate void CallBack();

    /// <summary>
    /// Ids start at 1 and increase with each call; the id is what StopDelay later removes.
    /// </summary>
    private int DelayCall(float t, CallBack callBack) {
        coroutineListIdx++;
        coroutineList.Add(coroutineListIdx, new KeyValuePair<float, CallBack>(t, callBack));
        return coroutineListIdx;
    }

    /// <summary>
    /// Removes each listed timer from the table, then empties the list so the ids are not reused.
    /// </summary>
    private void StopDelay(List<int> coroutines) {
        foreach (var call in coroutines) {
            StopDelay(call);
        }
        coroutines.Clear();
    }

    private void StopDelay(int coroutine) {
        coroutineList.Remove(coroutine);
    }

    /// <summary>
    /// Empties both per-advert id lists and the whole timer table, so no pending callback fires.
    /// </summary>
    private void StopAllDelay() {
        coroutineIcon.Clear();
        coroutineFullScreen.Clear();
        coroutineList.Clear();
    }
}

/*
 * Plays game sound effects and background music through AudioSources assigned in the Inspector,
 * reached by other code through the static Instance that Awake sets. Each Play method starts one
 * source, laughs and music pick a random entry from an array, and On and Off toggle this
 * GameObject's active state.
 */
using UnityEngine;

public class AudioMgr : MonoBehaviour
{
    public AudioSource unlock;
    public AudioSource audioRoll;
    public AudioSource[] audioLaughs;
    public AudioSource audioEatItem;
    public AudioSource audioEatSnowman;
    public AudioSource audioUseItem;
    public AudioSource audioFirst;
    public AudioSource audioErr;

    public AudioSource audioClock;
    public AudioSource audioTimeTips;
    public AudioSource audiobgm;
    public AudioClip[] bgms;

    private static AudioMgr inst;

    /// <summary>
    /// Instance stays null until some AudioMgr's Awake runs, and a later one overwrites it.
    /// </summary>
    public static AudioMgr Instance { get { return inst; } }
    bool isOn = true;
    // Use this for initialization
    void Awake()
    {
        inst = this;
    }

    public void On()
    {
        isOn = true;
        gameObject.SetActive(true);
    }

    public void Off()
    {
        isOn = false;
        gameObject.SetActive(false);
    }

    public void PlayUnlock()
    {
        // AudioSource.Play restarts a clip that is already playing, unlike the guarded PlayFirst.
        unlock.Play();
    }

    public void PlayLaugh()
    {
        // The integer Random.Range excludes its maximum, so three laughs yield index 0, 1 or 2; an
        // empty array throws.
        audioLaughs[Random.Range(0, audioLaughs.Length)].Play();
    }

    public void PlayEatItem()
    {
        audioEatItem.Play();
    }

    public void PlayEatSnowMan()
    {
        audioEatSnowman.Play();
    }

    public void PlayUseItem()
    {
        audioUseItem.Play();
    }

    public void PlayFirst()
    {//防止音频太长，多次调用播放，仅播放一次
        if (audioFirst.isPlaying)
        {
            return;
        }
        audioFirst.Play();
    }

    public void PlayErr()
    {
        audioErr.Play();
    }

    public void PlayTimeTips()
    {
        audioTimeTips.Play();
    }

    public void PlayTimeClock()
    {
        audioClock.Play();
    }

    public void PlayBgm()
    {
        // Each call picks a new random clip, which may be the same one, and restarts music from
        // the beginning.
        audiobgm.clip = bgms[Random.Range(0, bgms.Length)];
        audiobgm.Play();
    }

    public void StopBgm()
    {
        audiobgm.Stop();
    }
}

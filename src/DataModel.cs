/*
 * Keeps the player's settings and per-vehicle unlock state in PlayerPrefs, and reads the vehicle
 * table from the config/actor text asset on first use. isCarUnlock joins the two: a vehicle whose
 * ads value is 0 counts as unlocked without any stored flag.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// One row of config/actor, read from the coin, ads, name and talk attributes of an item element.
/// </summary>
public class ActorCfg
{
    public int coin;
    public int ads;
    public string name;
    public string talk;
}

/// <summary>
/// Player settings and vehicle unlocks, kept in PlayerPrefs; vehicle table from config/actor.
/// </summary>
public class DataModel
{
    static DataModel _instance;
    public static DataModel Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DataModel();
            }
            return _instance;
        }
    }

    List<ActorCfg> actors;

    public int curSkinId
    {
        get { return PlayerPrefs.GetInt("curSkinId", 0); }
        set { PlayerPrefs.SetInt("curSkinId", value); }
    }

    public string curName
    {
        get { return PlayerPrefs.GetString("curName", ""); }
        set { PlayerPrefs.SetString("curName", value); }
    }

    /// <summary>
    /// Vibration and audio both count as on when nothing has been stored.
    /// </summary>
    public bool isVibrateOn
    {
        get { return PlayerPrefs.GetInt("vibrate", 1) == 1; }
        set { PlayerPrefs.SetInt("vibrate", value ? 1 : 0); }
    }

    public bool isAudioOn
    {
        get { return PlayerPrefs.GetInt("audio", 1) == 1; }
        set { PlayerPrefs.SetInt("audio", value ? 1 : 0); }
    }

    public bool isCarUnlock(int idx)
    {
        return GetActorCfg(idx).ads == 0 || PlayerPrefs.GetInt("unlock" + idx, 0) == 1;
    }

    public void SetUnlockCar(int idx)
    {
        PlayerPrefs.SetInt("unlock" + idx, 1);
    }

    /// <summary>
    /// A counter of watched videos for each vehicle, starting at 0 and kept apart from the unlock
    /// flag.
    /// </summary>
    public int WatchVideoCount(int idx)
    {
        return PlayerPrefs.GetInt("video" + idx, 0);
    }

    public void WatchVideo(int idx)
    {
        PlayerPrefs.SetInt("video" + idx, WatchVideoCount(idx) + 1);
    }

    public ActorCfg GetActorCfg(int idx)
    {
        // The table is parsed once and then kept. idx is the position among root's child elements,
        // and an idx out of range makes the list indexer throw ArgumentOutOfRangeException.
        if (actors == null)
        {
            actors = new List<ActorCfg>();
            TextAsset asset = Resources.Load<TextAsset>("config/actor");
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(asset.text);
            foreach (XmlElement item in doc.SelectSingleNode("root").ChildNodes)
            {
                ActorCfg cfg = new ActorCfg();
                cfg.coin = int.Parse(item.GetAttribute("coin"));
                cfg.ads = int.Parse(item.GetAttribute("ads"));
                cfg.name = item.GetAttribute("name");
                cfg.talk = item.GetAttribute("talk");
                actors.Add(cfg);
            }
            Resources.UnloadAsset(asset);
        }
        return actors[idx];
    }
}

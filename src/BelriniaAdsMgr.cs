/*
 * Loads self-promotion ads from an XML config in persistent storage and shows a random entry of
 * the requested kind through a UI prefab. Init creates the UI, hooks its callbacks and reads the
 * config. When the saved app version differs from the running one, it first unpacks a zip from
 * streaming assets and reads the config once the unpack succeeds. Show calls only set wait flags;
 * the UI's OnUpdate callback consumes them on its next tick, shows an entry and raises the
 * matching opened event.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Video;

public class BelriniaAdsMgr
{
	const string BELRINIA_ADS_DIR_NAME = "BelriniaAds";
	BelriniaAdsUI belriniaAdsUI;
	bool isFirstLoad = false;
	bool inited = false;
	string _adsId = null;
	static BelriniaAdsMgr instance = null;

	public List<BelriniaAdsItem> iconAdsItems = new List<BelriniaAdsItem> ();
	public List<BelriniaAdsItem> insertAdsItems = new List<BelriniaAdsItem> ();
	public List<BelriniaAdsItem> rewardAdsItems = new List<BelriniaAdsItem> ();

	/// <summary>
	/// Pending show requests, cleared when OnUpdate handles them or when the matching Close call
	/// cancels them.
	/// </summary>
	bool waitShowIcon = false;
	BelriniaAdsIconPosition waitShowIconPos;
	bool waitShowInsert = false;
	bool waitShowReward = false;

	public event EventHandler<EventArgs> OnAdRewarded;
	public event EventHandler<EventArgs> OnIconAdClosed;
	public event EventHandler<EventArgs> OnInsertAdClosed;
	public event EventHandler<EventArgs> OnRewardAdClosed;
	public event EventHandler<EventArgs> OnIconAdOpened;
	public event EventHandler<EventArgs> OnInsertAdOpened;
	public event EventHandler<EventArgs> OnRewardOpened;

	public static BelriniaAdsMgr Instance{
		get{
			if (instance == null) {
				instance = new BelriniaAdsMgr ();
			}

			return instance;
		}
	}

	/// <summary>
	/// On a download error it returns without saving the version, so the next launch tries again,
	/// and the ad lists stay empty for this session.
	/// </summary>
	void UnPackStreamingAsset(){
		string bundleUrl = GetWWWLocalPath(GetStreamingAssetsPath ("BelriniaAds.zip"));
		string persistentDataPath = Application.persistentDataPath;
		DownLoad.Instance.DownloadFile (bundleUrl, wr => {
			if(wr.error != null)
			{
				wr.Dispose ();
				return;
			}

			if(wr.isDone){
				var stream = new MemoryStream (wr.downloadHandler.data);
				// OnComplete is assigned on the shared ShareZip instance, replacing any earlier
				// handler; the request is disposed only after unpacking ends.
				ShareZip.Instance.OnComplete = isSucc => {
					wr.Dispose ();
					if (isSucc) {
						Debug.LogError("FirstLoad Succ");
						// Saving the version here makes NeedReUnPack return false on later
						// launches until the app version changes.
						PlayerPrefs.SetString("BelriniaAdsUseVer",Application.version);
						ReadData();
					}
				};
				ShareZip.Instance.StartCoroutine (ShareZip.Instance.UnpackStream(stream, persistentDataPath));

			}
		});
	}

	void OnIconClose(){
		if (OnIconAdClosed != null) {
			OnIconAdClosed (this, null);
		}
	}

	void OnReward(){
		if (OnAdRewarded != null) {
			OnAdRewarded (this, null);
		}
	}

	/// <summary>
	/// Runs once per instance; later calls are ignored even with a different adsId. inited is set
	/// before an asynchronous unpack finishes, so ads may not be loaded yet when Init returns.
	/// </summary>
	public void Init(string adsId){
		if (inited == false) {
			_adsId = adsId;

			if (belriniaAdsUI == null) {
				var asset = Resources.Load<BelriniaAdsUI> (BELRINIA_ADS_DIR_NAME);
				belriniaAdsUI = GameObject.Instantiate (asset);
				// The reward callback is assigned and replaces any earlier one, while the close
				// handlers are added with +=.
				belriniaAdsUI.OnReward = OnReward;
				belriniaAdsUI.OnIconClose += () => {
					if (OnIconAdClosed != null)
						OnIconAdClosed (this, null);
				};
				belriniaAdsUI.OnInsertClose += () => {
					if (OnInsertAdClosed != null)
						OnInsertAdClosed (this, null);
				};
				belriniaAdsUI.OnRewardClose += () => {
					if (OnRewardAdClosed != null)
						OnRewardAdClosed (this, null);
				};
				belriniaAdsUI.OnUpdate += OnUpdate;
			}

			if (NeedReUnPack ()) {
				UnPackStreamingAsset ();
			} else {
				ReadData ();
			}

			inited = true;
		}
	}

	bool NeedReUnPack(){
		var ver = PlayerPrefs.GetString ("BelriniaAdsUseVer", string.Empty);
		if (ver != Application.version) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Reads cfg.xml synchronously. Each child of root is an ad with an id and per-platform URLs,
	/// holding icon/insert/reward elements whose children name media files. Every usable file
	/// becomes one item appended to the matching list.
	/// </summary>
	void ReadData(){
		//load xml
		var cfgPath = GetWWWLocalPath(GetPersistentDataPath ("BelriniaAds/cfg.xml"));
		var www = ResLoader.DownloadSync (cfgPath);

		XmlDocument doc = new XmlDocument ();
		// With no resolver, external DTDs and entities in the config are not fetched.
		doc.XmlResolver = null;
		doc.LoadXml (www.text);

		XmlNode root = doc.SelectSingleNode ("root");
		XmlNodeList adsNodes = root.ChildNodes;

		foreach (XmlElement adsNode in adsNodes) {
			string adsId = adsNode.GetAttribute ("id");
			// Skips the entry whose id matches the id passed to Init.
			if (adsId == _adsId) {
				continue;
			}


			string jumpUrl = string.Empty;
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				jumpUrl = adsNode.GetAttribute ("urlIOS");
			} else {
				jumpUrl = adsNode.GetAttribute ("urlAndroid");
			}

			// An ad with no link for the current platform contributes no items.
			if (string.IsNullOrEmpty (jumpUrl)) {
				continue;
			}

			foreach (XmlElement adsItemNode in adsNode.ChildNodes) {
				//icon,insert,reward
				string adsType = adsItemNode.Name;

				foreach (XmlElement sourceNode in adsItemNode.ChildNodes) {
					var path = GetPersistentDataPath ("BelriniaAds/"+sourceNode.GetAttribute ("path"));

					// Media listed in the config but missing on disk is skipped.
					if (!File.Exists (path)) {
						continue;
					}


					BelriniaAdsItem newAdItem = new BelriniaAdsItem ();
					newAdItem.id = adsId;

					var type = sourceNode.GetAttribute ("type");
					if (type == "image") {
						newAdItem.type = BelriniaAdsItem.AdsContentType.img;
					} else if (type == "video") {
						newAdItem.type = BelriniaAdsItem.AdsContentType.video;
					}
					newAdItem.sourceFilePath = GetWWWLocalPath(path);
					// int.Parse throws if either attribute is missing or not numeric. That ends
					// ReadData and keeps only the items added so far.
					newAdItem.showTime = int.Parse (sourceNode.GetAttribute ("showTime"));
					newAdItem.canCloseTime = int.Parse (sourceNode.GetAttribute ("canCloseTime"));

					// Clamps the close delay to the show time. For showTime 5, a canCloseTime of 8
					// or -1 becomes 5. A negative showTime leaves canCloseTime unchanged.
					if (newAdItem.showTime >= 0) {
						if (newAdItem.canCloseTime < 0 || newAdItem.canCloseTime > newAdItem.showTime) {
							newAdItem.canCloseTime = newAdItem.showTime;
						}
					}
						
					newAdItem.jumpUrl = jumpUrl;

					// Items under any other element name are dropped.
					if (adsType == "icon") {
						iconAdsItems.Add (newAdItem);
					} else if (adsType == "insert") {
						insertAdsItems.Add (newAdItem);
					} else if (adsType == "reward") {
						rewardAdsItems.Add (newAdItem);
					}
				}
			}
		}

		doc = null;
		www.Dispose ();
	}

	string GetWWWLocalPath(string path){
		if (Application.platform != RuntimePlatform.Android) {
			return "file://" + path;
		}
		if (path.Substring (0,3) != "jar" && path.Substring(0,4) != "file") {
			path = "file://" + path;
		}
		return path;
	}

	string GetStreamingAssetsPath(string subPath){
		return Path.Combine (Application.streamingAssetsPath, subPath);
	}

	string GetPersistentDataPath(string subPath){
		return Path.Combine (Application.persistentDataPath, subPath);
	}

	string GetTemporaryCachePath(string subPath){
		return Path.Combine (Application.temporaryCachePath, subPath);
	}

	/// <summary>
	/// Only queues the request; the icon appears on the UI's next OnUpdate.
	/// </summary>
	public void ShowIcon(BelriniaAdsIconPosition position){
		waitShowIcon = true;
		waitShowIconPos = position;
	}

	bool _ShowIcon(BelriniaAdsIconPosition position){
		// The flag is cleared before the empty check, so an empty list does not cause a retry on
		// every tick.
		waitShowIcon = false;

		if (iconAdsItems.Count == 0) {
			return false;
		}

		// The integer Range excludes its upper bound, so with 3 items the index is 0, 1 or 2.
		int index = UnityEngine.Random.Range (0, iconAdsItems.Count);

		var cfg = iconAdsItems [index];
		if (cfg.type == BelriniaAdsItem.AdsContentType.img) {
			var www = ResLoader.DownloadSync (cfg.sourceFilePath);
			Texture2D t = www.texture;
			www.Dispose ();
			belriniaAdsUI.PlayIconImage (t, cfg.showTime,cfg.canCloseTime);
		} else {
			belriniaAdsUI.PlayIconVideo (cfg.sourceFilePath, cfg.showTime,cfg.canCloseTime);
		}

		belriniaAdsUI.SetIconPosition (position);

		// Replaced on each show; the lambda captures this cfg, so a click opens the link of the ad
		// on screen.
		belriniaAdsUI.OnIconGoto = () => {
			Application.OpenURL (cfg.jumpUrl);
		}; 

		return true;
	}

	public void ShowInsert(){
		waitShowInsert = true;
	}

	bool _ShowInsert(){
		waitShowInsert = false;
		if (insertAdsItems.Count == 0) {
			return false;
		}

		int index = UnityEngine.Random.Range (0, insertAdsItems.Count);

		var cfg = insertAdsItems [index];
		if (cfg.type == BelriniaAdsItem.AdsContentType.img) {
			var www = ResLoader.DownloadSync (cfg.sourceFilePath);
			Texture2D t = www.texture;
			www.Dispose ();
			belriniaAdsUI.PlayFullScreenImage (t, cfg.showTime,cfg.canCloseTime);
		} else {
			belriniaAdsUI.PlayFullScreenVideo (cfg.sourceFilePath, cfg.showTime,cfg.canCloseTime);
		}
		belriniaAdsUI.OnFullScreenGoto = () => {
			Application.OpenURL (cfg.jumpUrl);
		}; 

		// Insert and reward ads share one full-screen view; this flag lets CloseInsert and
		// CloseReward tell which one is showing.
		belriniaAdsUI.SetReward(false);

		return true;
	}

	public void ShowReward(){
		waitShowReward = true;
	}

	bool _ShowReward(){
		waitShowReward = false;
		if (rewardAdsItems.Count == 0) {
			return false;
		}
		int index = UnityEngine.Random.Range (0, rewardAdsItems.Count);
		var cfg = rewardAdsItems [index];
		if (cfg.type == BelriniaAdsItem.AdsContentType.img) {
			var www = ResLoader.DownloadSync (cfg.sourceFilePath);
			Texture2D t = www.texture;
			www.Dispose ();
			belriniaAdsUI.PlayFullScreenImage (t, cfg.showTime,cfg.canCloseTime);
		} else {
			belriniaAdsUI.PlayFullScreenVideo (cfg.sourceFilePath, cfg.showTime,cfg.canCloseTime);
		}
		belriniaAdsUI.OnFullScreenGoto = () => {
			Application.OpenURL (cfg.jumpUrl);
		}; 

		belriniaAdsUI.SetReward(true);

		return true;
	}

	/// <summary>
	/// Also cancels a pending show request that has not been handled yet.
	/// </summary>
	public void CloseIcon(){
		waitShowIcon = false;
		if (belriniaAdsUI != null) {
			belriniaAdsUI.IconClose ();
		}
	}

	public void CloseInsert(){
		waitShowInsert = false;
		// Leaves a reward ad open, since both kinds share the full-screen view.
		if (belriniaAdsUI != null&&belriniaAdsUI.IsReward() == false) {
			belriniaAdsUI.FullScreenClose ();
		}
	}

	public void CloseReward(){
		waitShowReward = false;
		if (belriniaAdsUI != null && belriniaAdsUI.IsReward() == true) {
			belriniaAdsUI.FullScreenClose ();
		}
	}



	/// <summary>
	/// Handles requests in a fixed order: icon, insert, reward. If both full-screen requests are
	/// pending on the same tick, both are played into the shared view in that order. An opened
	/// event fires only when an item was actually shown.
	/// </summary>
	void OnUpdate(){
		if (waitShowIcon) {
			if (_ShowIcon (waitShowIconPos)) {
				if (OnIconAdOpened != null) {
					OnIconAdOpened (this, null);
				}
			}
		}

		if (waitShowInsert) {
			if (_ShowInsert ()) {
				if (OnInsertAdOpened != null) {
					OnInsertAdOpened (this, null);
				}
			}
		}

		if (waitShowReward) {
			if (_ShowReward()) {
				if (OnRewardOpened != null) {
					OnRewardOpened (this, null);
				}
			}
		}
	}




}

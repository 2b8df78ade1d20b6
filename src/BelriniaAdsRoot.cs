/*
 * Plain data record for one ad: its id, source file path, image or video kind, timings and jump
 * link.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class BelriniaAdsItem{
public enum AdsContentType{
    img,
    video
}

public string id;

public string sourceFilePath;//文件原始路径

public AdsContentType type;

public int showTime;

public int canCloseTime;

public string jumpUrl;
}

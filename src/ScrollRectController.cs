/*
 * Starts the center-tracking proxy in Start and stores each centered index it reports. That index
 * is exposed as centerIdx and forwarded to the SelectIndex action when one is set.
 */
using DG.Tweening;
using System;
using System.Xml.Schema;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRectCenter))]
[RequireComponent(typeof(ScrollRectCenterProxy))]
public class ScrollRectController:MonoBehaviour,IScrollRect{
    private int index;
    public Action<int> SelectIndex;
    public int centerIdx=>index;
    public void OnCenter(int index){
        this.index=index;
        SelectIndex?.Invoke(index);
    }
    
    void Start()
    {
       GetComponent<ScrollRectCenterProxy>().InitComponent();
    }
}

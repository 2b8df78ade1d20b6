/*
 * Each entry of the character scroll list takes its sibling index as its character index. It grays
 * itself while that character is locked and shows its frame when it is the centered one. Touching
 * an entry that is not selected asks the shared static proxy to center it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollItem : MonoBehaviour
{
    public ScrollRectController scrollRectController;
    
    
    private int _idx;

    public bool selected;

    private GameObject selectFrame;
    private RawImage bg;
    private RawImage icon;
    private GameObject btn_lock;
    
    public static ScrollRectCenterProxy scrollRectCenterProxy;
    
    // Use this for initialization
    private void Start()
    {
        // Reordering the content's children changes which character an entry stands for.
        _idx = transform.GetSiblingIndex();
        bg = transform.Find("bg").GetComponent<RawImage>();
        selectFrame = transform.Find("select").gameObject;
        icon = transform.Find("icon").GetComponent<RawImage>();
        btn_lock = transform.Find("lock").gameObject;
        
        
        scrollRectController.SelectIndex += OnCenter;

        _UpdateView();
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps the controller from calling a destroyed entry.
        scrollRectController.SelectIndex -= OnCenter;
    }

    private void _UpdateView()
    {
	    if (DataModel.Instance.isCarUnlock(_idx))
	    {
		    icon.material = null;
		    bg.material = null;
		    btn_lock.SetActive(false);
	    }
	    else
	    {
		    // This depends on PageStart.Start having already stored the gray material.
		    icon.material =PageStart.StaticGrayShader;
		    bg.material = PageStart.StaticGrayShader;
		    btn_lock.SetActive(true);
	    }
        selectFrame.SetActive(selected);
    }


    public void OnCenter(int idx)
    {
        selected = idx == _idx;
        _UpdateView();
    }

    public void OnTouch()
    {
        if (selected)
        {
            return;
        }
        
        scrollRectCenterProxy.SetUpdateItemCenter(_idx);
    }


    public void UnLockEffect()
    {
    }
}

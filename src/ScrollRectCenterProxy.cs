/*
 * Finds the child of a ScrollRect's content that lies nearest a reference transform along the
 * scroll axis, reports changes through onCenterItem and styles children from that result. The
 * centered child is enlarged, and alpha fades with distance. Every drag event recomputes the
 * center, and ending a drag also computes a content offset into targetPosition. InitComponent
 * wires the IScrollRect handler and schedules a styling pass that runs once at frame end.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
[RequireComponent(typeof(ScrollRectCenter))]
public class ScrollRectCenterProxy : MonoBehaviour, IEndDragHandler, IDragHandler
{
    /// <summary>
    /// Children are compared with this transform's world x when scrolling horizontally and with its
    /// world y when scrolling vertically.
    /// </summary>
    public RectTransform centerTransform;
    public delegate void OnCenterItem(int index);
    /// <summary>
    /// Invoked with the new index whenever the centered child changes, either from a drag or from
    /// SetUpdateItemCenter. InitComponent subscribes the IScrollRect handler.
    /// </summary>
    public OnCenterItem onCenterItem;
    //缩放的控制系数
    public float impactScaleRang = 2f;
    //透明度的控制系数
    public float impactAlphaRang = 2f;
    /// <summary>
    /// itemSize and itemSpacing feed only the horizontal target offset in OnUpdateContentPosition.
    /// </summary>
    public float itemSize;
    public float itemSpacing;
    /// <summary>
    /// Starts at 0, so the first child counts as centered until a drag or SetUpdateItemCenter
    /// changes it.
    /// </summary>
    int indexCenter;
    public bool isDrag;
    /// <summary>
    /// Content offset for the centered child, written by OnUpdateContentPosition and only stored by
    /// this class.
    /// </summary>
    public float targetPosition;
    public ImpactType impactTYpe = ImpactType.Both;
    public enum ImpactType
    {
        Scale,
        Alpha,
        Both,
        None
    }

    void Start()
    {
        // Clamped movement stops the content from moving past its bounds.
        scrollRect.movementType = ScrollRect.MovementType.Clamped;
        ScrollItem.scrollRectCenterProxy=this;
    }
    ScrollRect scrollRect { get { return GetComponent<ScrollRect>(); } }
    LayoutGroup layoutGroup { get { return scrollRect.content.GetComponent<LayoutGroup>(); } }
    IScrollRect scrollRects=>GetComponent<IScrollRect>();
    public void InitComponent(){
        // Each call adds the handler again, so calling InitComponent twice makes OnCenter run
        // twice per change.
        onCenterItem+=scrollRects.OnCenter;
        StartCoroutine(RefreshScrollview());
    }
    protected IEnumerator RefreshScrollview()
    {
        // Waiting until the frame ends lets layout place the children before their distances are
        // measured.
        yield return new WaitForEndOfFrame();
        // Both axis methods lead to the same pass, and with neither axis enabled nothing is
        // styled.
        if (scrollRect.horizontal)
        {
            OnUpdatePositionHor();
        }
        else if (scrollRect.vertical)
        {
            OnUpdatePositionVer();
        }
    }
    public void OnUpdatePositionVer()
    {
        OnUpdateItem();
    }
    public void OnUpdatePositionHor()
    {
        OnUpdateItem();
    }
    void OnUpdateItem()
    {
        for (int i = 0; i < scrollRect.content.childCount; i++)
        {
            UpdateItem(scrollRect.content.GetChild(i), indexCenter == i);
        }
    }

    /// <summary>
    /// Distance is taken along the scroll axis only (0 if neither axis is enabled) and clamped to
    /// the ratio range, so alpha falls linearly from 1 at the center to 0 at that range and beyond.
    /// For example, content 1000 wide with 5 children and impactAlphaRang 2 gives a range of 400,
    /// so a child 100 away gets alpha 0.75.
    /// </summary>
    void UpdateItem(Transform item, bool _isCenter)
    {
        float DistanceToCenter = 0;
        if (scrollRect.horizontal)
        {
            DistanceToCenter = Mathf.Abs(item.position.x - centerTransform.position.x);
        }
        else if (scrollRect.vertical)
        {
            DistanceToCenter = Mathf.Abs(item.position.y - centerTransform.position.y);
        }
        float scaleRang = Mathf.Clamp(DistanceToCenter, 0f, RatioScaleRange);
        float alphaRang = Mathf.Clamp(DistanceToCenter, 0f, RatioAlphaRange);

        if (impactTYpe == ImpactType.Alpha)
        {
            GetCanvasGroup(item).alpha = 1 - alphaRang / RatioAlphaRange;
        }
        else if (impactTYpe == ImpactType.Scale)
        {
            // Scale ignores distance: the centered child becomes 1.2 and every other child 1.
            if (_isCenter)
            {
                item.localScale = Vector3.one * 1.2f;
            }
            else
            {
                item.localScale = Vector3.one;
            }
        }
        else if (impactTYpe == ImpactType.Both)
        {
            if (_isCenter)
            {
                item.localScale = Vector3.one * 1.2f;
            }
            else
            {
                item.localScale = Vector3.one;
            }
            GetCanvasGroup(item).alpha = 1 - alphaRang / RatioAlphaRange;
        }
        else
        {
            item.localScale = Vector3.one;
            GetCanvasGroup(item).alpha = 1;
        }

    }

    /// <summary>
    /// Adds a CanvasGroup the first time a child needs one, so alpha can be set on any child.
    /// </summary>
    CanvasGroup GetCanvasGroup(Transform trans)
    {
        var ret = trans.GetComponent<CanvasGroup>();
        if (ret == null)
        {
            ret = trans.gameObject.AddComponent<CanvasGroup>();
        }
        return ret;
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        // The center is refreshed from the final positions before the target offset is computed
        // for it.
        OnUpdateItemCenter();
        OnUpdateContentPosition();
        isDrag = false;
    }
    public void OnDrag(PointerEventData eventData)
    {
        OnUpdateItemCenter();
        isDrag = true;
    }
    void OnUpdateContentPosition()
    {
        Vector3 target = scrollRect.content.GetChild(indexCenter).position;
        RectTransform rectTrans = scrollRect.content.GetChild(indexCenter).GetComponent<RectTransform>();
        if (scrollRect.horizontal)
        {
            // The horizontal target comes from the index alone: index 3 with itemSize 200 and
            // spacing 20 gives 3 × -200 - 3 × 20 = -660.
            targetPosition = indexCenter * (-itemSize) - indexCenter * itemSpacing;
        }
        else if (scrollRect.vertical)
        {
            // The vertical target uses world positions: content y minus the child's y, minus the
            // part of the child's height below its pivot and minus the layout's top padding.
            targetPosition = scrollRect.content.position.y - target.y - rectTrans.sizeDelta.y * rectTrans.pivot.y - layoutGroup.padding.top;
        }

    }
    //最近物体的索引值
    int NearestItemIndex()
    {
        if (centerTransform == null)
        {
            Debug.LogError("centerTransform Can not NUll");
        }
        // Ties go to the lower index because only a strictly smaller distance replaces the current
        // best. With no children, GetChild(0) throws.
        var nearestIndex = 0;
        if (scrollRect.horizontal)
        {
            var nearestRange = Mathf.Abs(centerTransform.transform.position.x -
           scrollRect.content.GetChild(0).transform.position.x);
            for (var i = 0; i < scrollRect.content.childCount; i++)
            {
                var currentRange = Mathf.Abs(centerTransform.transform.position.x -
                 scrollRect.content.GetChild(i).transform.position.x);
                if (currentRange < nearestRange)
                {
                    nearestIndex = i;
                    nearestRange = currentRange;
                }
            }
        }
        if (scrollRect.vertical)
        {
            var nearestRange = Mathf.Abs(centerTransform.transform.position.y -
           scrollRect.content.GetChild(0).transform.position.y);
            for (var i = 0; i < scrollRect.content.childCount; i++)
            {
                var currentRange = Mathf.Abs(centerTransform.transform.position.y -
                 scrollRect.content.GetChild(i).transform.position.y);
                if (currentRange < nearestRange)
                {
                    nearestIndex = i;
                    nearestRange = currentRange;
                }
            }
        }

        return nearestIndex;
    }

    /// <summary>
    /// Average length per child along the scroll axis times the coefficient. The horizontal size is
    /// used whenever vertical scrolling is off.
    /// </summary>
    float RatioScaleRange
    {
        get
        {
            if (scrollRect.vertical)
            {
                return ((scrollRect.content.GetComponent<RectTransform>().sizeDelta.y)
               / (scrollRect.content.childCount)) * impactScaleRang;
            }
            else
            {
                return ((scrollRect.content.GetComponent<RectTransform>().sizeDelta.x)
               / (scrollRect.content.childCount)) * impactScaleRang;
            }
        }
    }
    float RatioAlphaRange
    {
        get
        {
            if (scrollRect.vertical)
            {
                return ((scrollRect.content.GetComponent<RectTransform>().sizeDelta.y)
               / (scrollRect.content.childCount)) * impactAlphaRang;
            }
            else
            {
                return ((scrollRect.content.GetComponent<RectTransform>().sizeDelta.x)
             / (scrollRect.content.childCount)) * impactAlphaRang;
            }
        }
    }

    void OnUpdateItemCenter()
    {
        // The event fires only when the nearest child actually changes.
        if (indexCenter != NearestItemIndex())
        {
            indexCenter = NearestItemIndex();
            if (onCenterItem != null)
            {
                onCenterItem(indexCenter);
            }
        }

    }
    /// <summary>
    /// 设置某索引值到中心点
    /// </summary>
    public void SetUpdateItemCenter(int index)
    {
        StartCoroutine(OnSetItemCenter(index));
    }
    /// <summary>
    /// 设置某索引值到中心点
    /// </summary>
    IEnumerator OnSetItemCenter(int index)
    {
        // An index at or past the child count is ignored, and no one is notified.
        if (index >= scrollRect.content.childCount)
        {
            yield break;
        }
        yield return new WaitForEndOfFrame();
        if (indexCenter != index)
        {
            indexCenter = index;
            if (onCenterItem != null)
            {
                onCenterItem(indexCenter);
            }
        }
        // Runs even when the index was already centered, so targetPosition is refreshed either
        // way.
        OnUpdateContentPosition();
    }
}

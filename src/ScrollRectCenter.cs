/*
 * A ScrollRect that snaps its content to the target position held by the ScrollRectCenterProxy on
 * the same object. In each LateUpdate, while the content is more than 1 unit from the target on
 * the scroll axis, the proxy is asked to update its position. Unless a drag is in progress, the
 * content then eases toward the target. The base LateUpdate is not called, so this class and the
 * proxy move the content themselves.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRectCenterProxy))]
public class ScrollRectCenter : ScrollRect
{

	private Vector3 currentVelocity = Vector3.zero;

	protected override void Awake()
    {
	    content.localPosition=Vector3.zero;

    }

	public ScrollRectCenterProxy scrollRectCenterProxy
    {
        get
        {
            // GetComponent runs on every access, and RequireComponent ensures the proxy is
            // present.
            return GetComponent<ScrollRectCenterProxy>();
        }
    }

	

    private void Update()
    {
       
        for (int i = 0; i < content.transform.childCount; i++)
        {
	        // Debug lines from the center marker to each child; they are visible in the Scene view
	        // only.
	        Debug.DrawLine(scrollRectCenterProxy.centerTransform.position, content.transform.GetChild(i).position, Color.green);
        }
    }

    protected override void LateUpdate()
    {
        if (!content)
        {
            return;
        }
        
        // When both axes are enabled, only the vertical one is handled.
        if (vertical)
        {
            // Within 1 unit the method returns and snapping stops; for example, y = 100.4 against
            // a target of 100 stops here.
            if (Mathf.Abs(content.localPosition.y - scrollRectCenterProxy.targetPosition) > 1f)
            {
                OnUpdatePositionVer();
            }
            else
            {
                return;
            }
        }
        else if (horizontal)
        {
            if (Mathf.Abs(content.localPosition.x - scrollRectCenterProxy.targetPosition) > 1f)
            {
                OnUpdatePositionHor();
            }
            else
            {
                return;
            }
        }


      

		if (!scrollRectCenterProxy.isDrag)
        {
	        if (vertical)
	        {
		        var targetPosition = new Vector3(content.localPosition.x, scrollRectCenterProxy.targetPosition, content.localPosition.z);

		       
				// currentVelocity carries over between frames for SmoothDamp, and unscaled time
				// keeps the snap running when Time.timeScale is 0.
				content.localPosition =
					 Vector3.SmoothDamp(content.localPosition,
					                    targetPosition,
					                    ref currentVelocity,
					                    0.05f, Mathf.Infinity,
					                    Time.unscaledDeltaTime);

	        }
	        else if (horizontal)
	        {
		        var targetPosition = new Vector3(scrollRectCenterProxy.targetPosition, content.localPosition.y, content.localPosition.z);
		        
		        content.localPosition =
			        Vector3.SmoothDamp(content.localPosition,
			                           targetPosition,
			                           ref currentVelocity,
			                           0.05f, Mathf.Infinity,
			                           Time.unscaledDeltaTime);
	        }
        }
    }


    void OnUpdatePositionHor()
    {
        scrollRectCenterProxy.OnUpdatePositionHor();
    }

    void OnUpdatePositionVer()
    {
        scrollRectCenterProxy.OnUpdatePositionVer();
    }

    
}

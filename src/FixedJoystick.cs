/*
 * Keeps a joystick fixed in place. Start records the background's screen position once, and each
 * press or drag measures the pointer from that point, scales it by half the background width into
 * an input vector no longer than 1, clamps it and moves the handle. Release zeroes both.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FixedJoystick : Joystick
{

    Vector2 joystickPosition = Vector2.zero;
    private Camera cam;

    void Start()
    {
        // An overlay canvas is drawn in screen space, so only the other modes project through the
        // canvas's camera.
        Canvas canvas = GetComponentInParent<Canvas>();
        cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        // Measured only once, so if the background moves after Start, drags are still measured
        // from the old point.
        joystickPosition = RectTransformUtility.WorldToScreenPoint(cam, background.position);
    }
    public override void OnDrag(PointerEventData eventData)
    {
        Vector2 direction = eventData.position - joystickPosition;
        // With a background 200 wide the radius is 100: a pointer 50 to the right gives (0.5, 0),
        // and one 300 to the right is normalized to (1, 0).
        inputVector = (direction.magnitude > background.sizeDelta.x / 2f) ? direction.normalized : direction / (background.sizeDelta.x / 2f);
        ClampJoystick();
        handle.anchoredPosition = (inputVector * background.sizeDelta.x / 2f) * handleLimit;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        OnDrag(eventData);

    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        inputVector = Vector2.zero;
        handle.anchoredPosition = Vector2.zero;
    }
}

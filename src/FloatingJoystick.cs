/*
 * Shows a joystick wherever the pointer lands: a press shows the background there and makes that
 * point the center. Drags measure from that center into an input vector of at most length 1 and
 * move the handle, and release hides the background and zeroes the input.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class FloatingJoystick : Joystick
{


    Vector2 joystickCenter = Vector2.zero;

    void Start()
    {

    }
    public override void OnDrag(PointerEventData eventData)
    {
        Vector2 direction = eventData.position - joystickCenter;
        inputVector = (direction.magnitude > background.sizeDelta.x / 2f) ? direction.normalized : direction / (background.sizeDelta.x / 2f);
        ClampJoystick();
        handle.anchoredPosition = (inputVector * background.sizeDelta.x / 2f) * handleLimit;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        background.gameObject.SetActive(true);
        background.position = eventData.position;
        handle.anchoredPosition = Vector2.zero;
        joystickCenter = eventData.position;
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        background.gameObject.SetActive(false);
        inputVector = Vector2.zero;
    }

}

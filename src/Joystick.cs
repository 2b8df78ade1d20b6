/*
 * Base for on-screen sticks. Subclasses handle the pointer events and write inputVector, which
 * Horizontal and Vertical read out. ClampJoystick zeroes the axis that joystickMode locks and
 * leaves both axes for AllAxis.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class Joystick : MonoBehaviour, IDragHandler, IPointerUpHandler, IPointerDownHandler
{
    public RectTransform background;
    public RectTransform handle;
    [Range(0f, 2f)] public float handleLimit = 1f;
    public JoystickMode joystickMode = JoystickMode.AllAxis;

    /// <summary>
    /// Starts at zero, so both axes read 0 until a subclass writes it.
    /// </summary>
    protected Vector2 inputVector = Vector2.zero;

    public float Horizontal { get { return inputVector.x; } }
    public float Vertical { get { return inputVector.y; } }

    public abstract void OnDrag(PointerEventData eventData);
    public abstract void OnPointerDown(PointerEventData eventData);
    public abstract void OnPointerUp(PointerEventData eventData);

    protected void ClampJoystick()
    {
        if (joystickMode == JoystickMode.Horizontal)
        {
            inputVector = new Vector2(inputVector.x, 0f);
        }
        if (joystickMode == JoystickMode.Vertical)
        {
            inputVector = new Vector2(0f, inputVector.y);
        }
    }
}

/// <summary>
/// Declares a button kind (undefined, previous or next) and a joystick axis mode.
/// </summary>
public enum ButtonTypes
{
    NotDefined,
    Previous,
    Next
}
public enum JoystickMode
{
    AllAxis,
    Horizontal,
    Vertical
}

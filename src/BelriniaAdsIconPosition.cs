/// <summary>
/// Eight placement values: the four sides, then the four corners.
/// </summary>
public enum BelriniaAdsIconPosition
{
    Top,
    Bottom,
    Left,
    Right,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}

/// <summary>
/// A callback contract that receives the index of the item that became centered in a scroll view.
/// </summary>
public interface IScrollRect
{
    void OnCenter(int index);
}

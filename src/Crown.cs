using UnityEngine;

/// <summary>
/// Marks the top scorer by floating over its head.
/// </summary>
public class Crown : MonoBehaviour
{
    public GamePlayer target;
    public float height = 4f;

    void LateUpdate()
    {
        if (target != null)
        {
            transform.position = target.transform.position + Vector3.up * height * target.scoreScale;
        }
    }
}

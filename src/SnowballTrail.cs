/*
 * Holds the TrailRenderer that Snowball clears, sorts and widens.
 */
using UnityEngine;

public class SnowballTrail : MonoBehaviour
{
    public TrailRenderer trailRenderer;
}

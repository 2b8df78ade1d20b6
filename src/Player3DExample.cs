/*
 * Each frame, maps joystick input onto the XZ ground plane, faces the object along that direction
 * and moves it in world space at moveSpeed scaled by deflection.
 */
using UnityEngine;
public class Player3DExample : MonoBehaviour
{
	public Joystick joystick;
	public float moveSpeed = 8f;
    void Update()
	{
		var direction = Vector3.right* joystick.Horizontal + Vector3.forward * joystick.Vertical;
		if (direction != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(direction);
			transform.Translate(direction * moveSpeed * Time.deltaTime, Space.World);
		}
	}
}

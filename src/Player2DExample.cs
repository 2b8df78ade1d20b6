/*
 * Each frame, moves the object in the XY plane by joystick input times moveSpeed per second, so
 * speed grows with stick deflection, and turns its up axis toward the movement. Zero input leaves
 * it still.
 */
using UnityEngine;
public class Player2DExample : MonoBehaviour
{
	public Joystick joystick;
	public float moveSpeed = 8f;
	
    void Update()
	{
		var direction = Vector3.right * joystick.Horizontal + Vector3.up * joystick.Vertical;
		if (direction != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(Vector3.forward, direction);
			transform.Translate(direction * moveSpeed * Time.deltaTime, Space.World);
		}
	}
}

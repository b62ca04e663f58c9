using UnityEngine;

/// <summary>
/// The camera: turns about the vertical axis with the mouse's horizontal movement, orbitSpeedMultiplier
/// times as fast; the marble moves relative to it.
/// </summary>
public class UserCamera : Base
{
	public float orbitSpeedMultiplier = 1;

	public override void Update()
	{
		transform.Rotate(0, Input.GetAxis("Mouse X") * orbitSpeedMultiplier, 0);
	}
}

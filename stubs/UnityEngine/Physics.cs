// Stands in for Unity's physics (not rebuilt here): gravity, forces, and resting on the top of boxes.
// No rotation and no other collisions.

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool useGravity = true;
		public float mass = 1;

		public void AddForce(Vector3 force)
		{
			velocity = velocity + force * (Time.fixedDeltaTime / mass);
		}

		// Resting on a box, the body loses part of its horizontal speed to friction each step.
		internal void Step()
		{
			if (useGravity) velocity.y -= 9.81f * Time.fixedDeltaTime;
			Vector3 before = transform.position;
			Vector3 after = before + velocity * Time.fixedDeltaTime;
			foreach (Component component in Engine.components)
			{
				BoxCollider box = component as BoxCollider;
				if (box != null && box.gameObject.activeSelf && box.Holds(before, after))
				{
					after.y = box.top;
					velocity = new Vector3(velocity.x * 0.95f, 0, velocity.z * 0.95f);
				}
			}
			transform.position = after;
		}
	}

	public class Collider : Component
	{
	}

	// The box is its transform's position and localScale.
	public class BoxCollider : Collider
	{
		internal float top { get { return transform.position.y + transform.localScale.y / 2; } }

		internal bool Holds(Vector3 before, Vector3 after)
		{
			Vector3 center = transform.position;
			Vector3 size = transform.localScale;
			return Mathf.Abs(after.x - center.x) <= size.x / 2 && Mathf.Abs(after.z - center.z) <= size.z / 2 && before.y >= top - 0.0001f && after.y <= top;
		}
	}

	public class Collision
	{
	}
}

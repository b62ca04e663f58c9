// Stands in for the Unity engine (not rebuilt here): objects, components, scripts and coroutines,
// with only the members that the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static void Destroy(Object obj)
		{
			if (obj is GameObject) ((GameObject)obj).Destroy();
			else if (obj is Component) ((Component)obj).Destroy();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (Component component in Engine.components)
			{
				if (component is T) return (T)(Object)component;
			}
			return null;
		}
	}

	public class GameObject : Object
	{
		private bool active = true;
		internal List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return active; } }

		public void SetActive(bool value)
		{
			active = value;
		}

		// A script added while the player runs gets Awake at once; the loaded scene's wait for the player.
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			component.name = name;
			components.Add(component);
			Engine.components.Add(component);
			if (Engine.running && component is MonoBehaviour) (component as MonoBehaviour).Send("Awake");
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component component in components)
			{
				if (component is T) return (T)component;
			}
			return null;
		}

		internal void Destroy()
		{
			destroyed = true;
			foreach (Transform child in transform.children.ToArray()) child.gameObject.Destroy();
			transform.parent = null;
			foreach (Component component in components.ToArray()) component.Destroy();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		internal void Destroy()
		{
			destroyed = true;
			gameObject.components.Remove(this);
			Engine.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		private Dictionary<string, Action> messages = new Dictionary<string, Action>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(this, routine);
			coroutine.Resume();
			if (!coroutine.done) Engine.coroutines.Add(coroutine);
			return coroutine;
		}

		// Unity's messages are found by name; one that throws is logged and ends only that call.
		internal void Send(string message)
		{
			Action call;
			if (!messages.TryGetValue(message, out call))
			{
				MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				call = method == null ? null : method.CreateDelegate<Action>(this);
				messages[message] = call;
			}
			if (call == null) return;
			try
			{
				call();
			}
			catch (Exception e)
			{
				Debug.LogException(e, this);
			}
		}
	}

	public class Transform : Component
	{
		private Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		private float yaw;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
			}
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		// Only the turn about the vertical axis is kept.
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			yaw += yAngle;
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			double angle = yaw * Math.PI / 180;
			float cos = (float)Math.Cos(angle);
			float sin = (float)Math.Sin(angle);
			return new Vector3(direction.x * cos + direction.z * sin, direction.y, direction.z * cos - direction.x * sin);
		}
	}

	public class Coroutine
	{
		private MonoBehaviour owner;
		private IEnumerator routine;
		private object waitFor;
		private int frame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		// null waits a frame, a WWW until it is done, a Coroutine until it ends.
		internal bool ready
		{
			get
			{
				if (waitFor is WWW) return ((WWW)waitFor).isDone;
				if (waitFor is Coroutine) return ((Coroutine)waitFor).done;
				return Time.frameCount > frame;
			}
		}

		internal void Step()
		{
			if (owner.destroyed) done = true;
			else if (ready) Resume();
		}

		internal void Resume()
		{
			try
			{
				done = !routine.MoveNext();
				waitFor = done ? null : routine.Current;
				frame = Time.frameCount;
			}
			catch (Exception e)
			{
				done = true;
				Debug.LogException(e, owner);
			}
		}
	}
}

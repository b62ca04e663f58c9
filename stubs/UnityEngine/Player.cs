// Stands in for the Unity player (not rebuilt here): a text player that runs the loaded scene frame by frame,
// takes its input a line at a time and prints what a frame drew.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Player
	{
		// The scene's Awake calls run first, then its first frame; each input line is one frame of input
		// (hold and wait run several, screen none), until the input ends or the game quits.
		public static void Run(TextReader input, TextWriter output)
		{
			Engine.output = output;
			Engine.running = true;
			try
			{
				foreach (Component component in Engine.components.ToArray())
				{
					if (component is MonoBehaviour) ((MonoBehaviour)component).Send("Awake");
				}
				Engine.Frame();
				string line;
				while (!Application.quitting && (line = input.ReadLine()) != null)
				{
					try
					{
						Play(line.Trim());
					}
					catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
					{
						Engine.Write("Bad input: " + line + " (press KEY, hold KEY SECONDS, type TEXT, click X Y, mouse X Y, scroll N, wait SECONDS, screen)");
					}
				}
			}
			finally
			{
				Engine.Reset();
			}
		}

		private static void Play(string line)
		{
			string[] words = line.Split(' ');
			switch (words[0])
			{
				case "press":
					Input.Press(Input.KeyOf(words[1]));
					Engine.Frame();
					break;
				case "hold":
					KeyCode key = Input.KeyOf(words[1]);
					float seconds = Number(words[2]);
					Input.Press(key);
					Input.held.Add(key);
					Frames(seconds);
					Input.held.Remove(key);
					break;
				case "type":
					GUI.typed = line.Substring(5);
					Engine.Frame();
					break;
				case "click":
					Input.Click(Number(words[1]), Number(words[2]));
					Engine.Frame();
					break;
				case "mouse":
					Input.MoveMouse(Number(words[1]), Number(words[2]));
					Engine.Frame();
					break;
				case "scroll":
					Input.Scroll((int)Number(words[1]));
					Engine.Frame();
					break;
				case "wait":
					Frames(Number(words[1]));
					break;
				case "screen":
					Engine.Write("--- frame " + Time.frameCount + ", " + Engine.Format(Time.time) + " s ---");
					foreach (string drawn in GUI.Drawn()) Engine.Write(drawn);
					foreach (Component component in Engine.components)
					{
						Renderer renderer = component as Renderer;
						if (renderer != null && renderer.gameObject.activeSelf) Engine.Write("Renderer " + renderer.name + " " + renderer.transform.position + " " + (renderer.material == null ? "none" : renderer.material.name));
					}
					break;
				case "":
					break;
				default:
					throw new FormatException();
			}
		}

		private static void Frames(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / Time.deltaTime));
			for (int i = 0; i < frames && !Application.quitting; i++) Engine.Frame();
		}

		private static float Number(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}
	}
}

using System;
using UnityEngine;

/// <summary>
/// The start: lays out what the game's scene holds, then runs it in the text player on standard input and output.
/// </summary>
public static class Program
{
	public static void Main()
	{
		loadScene();
		Player.Run(Console.In, Console.Out);
	}

	public static void loadScene()
	{
		GameObject game = new GameObject("Game");
		game.AddComponent<Config>();
		game.AddComponent<Environment>();
		game.AddComponent<User>();
		new GameObject("Main Camera").AddComponent<UserCamera>();
	}
}

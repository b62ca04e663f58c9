using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets its own game server on a free loopback port, and plays the example's scene in the player
/// as a person would.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected const string Login = "click 400 250\ntype alice\nclick 400 290\ntype secret\nclick 400 350\nwait 1";
	protected const string Alice = "player_name=alice&password=secret";
	private static HttpClient client = new HttpClient();
	private Server server;
	protected string url;

	protected GameTest()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		server = Server.Start(url);
		System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
	}

	public void Dispose()
	{
		server.Stop();
	}

	protected static string Command(string command)
	{
		return "press backquote\ntype " + command + "\npress return\nwait 1";
	}

	protected static string Play(params string[] lines)
	{
		return Play(null, lines);
	}

	// onKeyP stands for the game's other scripts: it is called with the marble when p is pressed.
	protected static string Play(Action<UserMarble> onKeyP, params string[] lines)
	{
		Program.loadScene();
		if (onKeyP != null) new GameObject("Other").AddComponent<OtherScript>().onKeyP = onKeyP;
		StringWriter output = new StringWriter();
		Player.Run(new StringReader(string.Join("\n", lines)), output);
		return output.ToString();
	}

	// What each `screen` printed, in order.
	protected static string[] Screens(string output)
	{
		return output.Split("--- frame").Skip(1).ToArray();
	}

	protected static string LastScreen(string output)
	{
		return Screens(output).Last();
	}

	// The text of the control that starts with these words and rect.
	protected static string Line(string screen, string start)
	{
		return screen.Split('\n').First(line => line.StartsWith(start));
	}

	protected static Vector3 Marble(string screen)
	{
		Match match = Regex.Match(screen, @"Renderer Marble \((.*?), (.*?), (.*?)\)");
		return new Vector3(float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture));
	}

	// Asks the game server directly, as another client of it would; returns the answer's data.
	protected string Post(string endpoint, string form)
	{
		HttpContent content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded");
		string answer = client.PostAsync(url + "/APIMarble/" + endpoint + "/", content).Result.Content.ReadAsStringAsync().Result;
		return answer.Split('"')[9];
	}

	protected void Register(string form, int gold, int hiScore)
	{
		Post("auth", form);
		Post("deposit_gold", form + "&gold_amount=" + gold);
		Post("update_hi_score", form + "&hi_score=" + hiScore);
	}
}

public class OtherScript : MonoBehaviour
{
	public Action<UserMarble> onKeyP;

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.P)) onKeyP(FindObjectOfType<UserMarble>());
	}
}

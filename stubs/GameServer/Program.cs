// Stands in for the game's web server (https://game-server.example/APIMarble/<endpoint>/), which can't be had:
// a plain console program on this machine's loopback, at GAME_SERVER_URL (default http://127.0.0.1:5080),
// that keeps its players in memory. Each POST of a url-encoded form gets one line,
// {"status":1,"message":"","data":"..."}: status 1 for success and 0 for a refusal, with its reason.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace GameServer
{
	public class Server
	{
		private class Account
		{
			internal string password;
			internal int gold;
			internal int hiScore;
			internal Dictionary<string, string> settings = new Dictionary<string, string> { { "effects_volume", "0.5" }, { "music_volume", "0.5" }, { "mouse_speed", "1" }, { "marble_skin", "green" } };
			internal Dictionary<string, string> skins = new Dictionary<string, string> { { "green", DateTime.Now.ToString("yyyy-MM-dd HH:mm") } };
		}

		private static Dictionary<string, int> skinsSold = new Dictionary<string, int> { { "green", 0 }, { "blue", 50 }, { "red", 100 }, { "gold", 500 } };
		private static Dictionary<string, string> settingFields = new Dictionary<string, string> { { "effects_volume", "volume" }, { "music_volume", "volume" }, { "mouse_speed", "speed" }, { "marble_skin", "skin" } };

		private Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		private HttpListener listener = new HttpListener();

		public static void Main()
		{
			string url = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:5080";
			Start(url);
			Console.WriteLine("Game server stand-in listening on " + url);
			Thread.Sleep(Timeout.Infinite);
		}

		public static Server Start(string url)
		{
			Server server = new Server();
			server.listener.Prefixes.Add(url.TrimEnd('/') + "/");
			server.listener.Start();
			new Thread(server.Serve) { IsBackground = true }.Start();
			return server;
		}

		public void Stop()
		{
			listener.Close();
		}

		// One request at a time, so the players need no lock.
		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string endpoint = context.Request.Url.AbsolutePath.TrimEnd('/');
				NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
				string answer;
				try
				{
					answer = Answer(endpoint.Substring(endpoint.LastIndexOf('/') + 1), form);
				}
				catch (Exception e) when (e is FormatException || e is ArgumentNullException || e is OverflowException)
				{
					answer = Reply(0, "Bad request.", "");
				}
				byte[] body = Encoding.UTF8.GetBytes(answer);
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		private string Answer(string endpoint, NameValueCollection form)
		{
			if (endpoint == "query_marble_skins") return Reply(1, "", string.Join("|", skinsSold.Select(skin => skin.Key + ";" + skin.Value)));
			if (endpoint == "query_leaderboard") return Reply(1, "", string.Join("|", accounts.OrderByDescending(account => account.Value.hiScore).Take(10).Select(account => account.Key + ";" + account.Value.hiScore)));

			string name = form["player_name"] ?? "";
			string password = form["password"] ?? "";
			if (endpoint == "auth")
			{
				if (name == "" || password == "") return Reply(0, "Pick a name and a password.", "");
				if (!accounts.ContainsKey(name)) accounts[name] = new Account { password = password };
			}
			Account player;
			if (!accounts.TryGetValue(name, out player)) return Reply(0, "Unknown player.", "");
			if (player.password != password) return Reply(0, "Wrong password.", "");

			foreach (string setting in settingFields.Keys)
			{
				if (endpoint == "update_" + setting) player.settings[setting] = form[settingFields[setting]] ?? player.settings[setting];
				if (endpoint == "update_" + setting || endpoint == "query_" + setting) return Reply(1, "", player.settings[setting]);
			}
			switch (endpoint)
			{
				case "auth":
					return Reply(1, "", "");
				case "query_gold":
					return Reply(1, "", player.gold);
				case "deposit_gold":
					return Deposit(player, int.Parse(form["gold_amount"]), form["recipient_name"]);
				case "query_hi_score":
					return Reply(1, "", player.hiScore);
				case "update_hi_score":
					player.hiScore = Math.Max(player.hiScore, int.Parse(form["hi_score"]));
					return Reply(1, "", player.hiScore);
				case "query_my_marble_skins":
					return Reply(1, "", string.Join("|", player.skins.Select(skin => skin.Key + ";" + skin.Value)));
				case "buy_marble_skin":
					string skin = form["skin"] ?? "";
					if (!skinsSold.ContainsKey(skin)) return Reply(0, "Unknown skin.", "");
					if (player.skins.ContainsKey(skin)) return Reply(0, "You already own that skin.", "");
					if (player.gold < skinsSold[skin]) return Reply(0, "Not enough gold.", "");
					player.gold -= skinsSold[skin];
					player.skins[skin] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
					return Reply(1, "", player.gold);
			}
			return Reply(0, "Unknown request.", "");
		}

		// A gift moves the gold from the sender to the recipient; no balance goes below 0.
		private string Deposit(Account player, int amount, string recipientName)
		{
			if (recipientName == null)
			{
				if (player.gold + amount < 0) return Reply(0, "Not enough gold.", "");
				player.gold += amount;
				return Reply(1, "", player.gold);
			}
			Account recipient;
			if (!accounts.TryGetValue(recipientName, out recipient)) return Reply(1, "No player is named " + recipientName + ".", "no");
			if (player.gold - amount < 0 || recipient.gold + amount < 0) return Reply(0, "Not enough gold.", "");
			player.gold -= amount;
			recipient.gold += amount;
			return Reply(1, "", player.gold);
		}

		private static string Reply(int status, string message, object data)
		{
			return "{\"status\":" + status + ",\"message\":\"" + message + "\",\"data\":\"" + data + "\"}";
		}
	}
}

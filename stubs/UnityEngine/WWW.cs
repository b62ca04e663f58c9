// Stands in for Unity's WWW and WWWForm (not rebuilt here): a url-encoded form posted over HTTP.
// The setting GAME_SERVER_URL (default http://127.0.0.1:5080) takes the place of the game server's origin.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		private List<string> fields = new List<string>();

		public void AddField(string fieldName, string value) { fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}

	public class WWW
	{
		private static HttpClient client = new HttpClient();
		private Task<string> request;
		private int frame;
		private string answer;
		private string failure;

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			string origin = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:5080";
			ByteArrayContent content = new ByteArrayContent(postData);
			foreach (KeyValuePair<string, string> header in headers) content.Headers.TryAddWithoutValidation(header.Key, header.Value);
			frame = Time.frameCount;
			request = Post(url.Replace("https://game-server.example", origin.TrimEnd('/')), content);
		}

		private static async Task<string> Post(string url, HttpContent content)
		{
			HttpResponseMessage response = await client.PostAsync(url, content);
			return await response.Content.ReadAsStringAsync();
		}

		// The answer is taken in the second frame after the request, as a round trip takes at least a frame.
		public bool isDone
		{
			get
			{
				if (Time.frameCount - frame < 2) return false;
				Finish();
				return true;
			}
		}

		public string text { get { Finish(); return answer; } }
		public string error { get { Finish(); return failure; } }

		private void Finish()
		{
			if (answer != null) return;
			try
			{
				answer = request.GetAwaiter().GetResult();
			}
			catch (Exception e)
			{
				failure = e.Message;
				answer = string.Empty;
			}
		}
	}
}

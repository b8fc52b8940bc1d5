using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace WebAPI
{
	// The game's calls to its server, run as coroutines: GET ping, GET settings, POST signup.
	// The address comes from AppSettings (or GAME_SERVER_URL); with no server the calls report failure.
	public static class Request
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

		public static string Server = new AppSettings().Server;

		public static bool IsConnected { get; private set; }

		private class SignUpResult
		{
			public bool success;
			public string[] errors;
		}

		// pings the server and, when it answers, loads its settings
		public static IEnumerator CheckConnection(Action<bool> callback)
		{
			var ping = send(HttpMethod.Get, "ping", null);
			while (!ping.IsCompleted)
			{
				yield return null;
			}

			IsConnected = ping.Result != null;
			Debug.LogFormat("game server {0} {1}", Server, IsConnected ? "connected" : "not connected");

			if (IsConnected)
			{
				yield return LoadSettings();
			}

			callback?.Invoke(IsConnected);
		}

		public static IEnumerator LoadSettings()
		{
			var request = send(HttpMethod.Get, "settings", null);
			while (!request.IsCompleted)
			{
				yield return null;
			}

			Dictionary<string, string> loaded = null;
			if (request.Result != null)
			{
				try
				{
					loaded = JsonConvert.DeserializeObject<Dictionary<string, string>>(request.Result);
				}
				catch (JsonException ex)
				{
					Debug.LogWarningFormat("bad settings from server: {0}", ex.Message);
				}
			}

			if (loaded != null)
			{
				RemoteSettings.Load(loaded);
			}
			GameEvents.Events.instance.Raise(new GameEvents.WebSettingsLoaded { Success = loaded != null });
		}

		// signs the address up for news; the callback gets the server's errors (or "not connected")
		public static IEnumerator SubmitEmail(string email, Action<bool, string[]> callback)
		{
			var body = JsonConvert.SerializeObject(new Dictionary<string, string> { { "email", email } });
			var request = send(HttpMethod.Post, "signup", body);
			while (!request.IsCompleted)
			{
				yield return null;
			}

			if (request.Result == null)
			{
				callback?.Invoke(false, new[] { "not connected" });
				yield break;
			}

			var result = JsonConvert.DeserializeObject<SignUpResult>(request.Result);
			callback?.Invoke(result.success, result.errors ?? new string[0]);
		}

		// the answer's text, or null when the server can't be reached or refuses
		private static async Task<string> send(HttpMethod method, string path, string json)
		{
			try
			{
				var message = new HttpRequestMessage(method, Server + path);
				if (json != null)
				{
					message.Content = new StringContent(json, Encoding.UTF8, "application/json");
				}

				using (var response = await client.SendAsync(message).ConfigureAwait(false))
				{
					var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					return response.IsSuccessStatusCode ? text : null;
				}
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is UriFormatException || ex is InvalidOperationException)
			{
				return null;
			}
		}
	}
}

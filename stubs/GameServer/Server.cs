// Stand-in for the game's web server (remote settings and e-mail sign-up), which can't be had here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace GameServer
{
	// A plain HTTP server on this machine: GET /ping, GET /settings (the JSON object kept in the settings file),
	// POST /signup {"email": ...} (recorded one a line in the sign-ups file; an address already there is refused).
	public class Server : IDisposable
	{
		public const string AlreadyAdded = "Email address already added";

		private readonly HttpListener listener = new HttpListener();
		private readonly object fileLock = new object();
		private Thread thread;

		public string Url { get; private set; }
		public string SettingsFile { get; private set; }
		public string SignUpsFile { get; private set; }

		// url like "http://127.0.0.1:8787/"; the files are made when missing
		public Server(string url, string settingsFile, string signUpsFile)
		{
			Url = url.EndsWith("/") ? url : url + "/";
			SettingsFile = settingsFile;
			SignUpsFile = signUpsFile;
			listener.Prefixes.Add(Url);
		}

		public void Start()
		{
			if (!File.Exists(SettingsFile))
			{
				File.WriteAllText(SettingsFile, "{}");
			}
			listener.Start();
			thread = new Thread(serve) { IsBackground = true, Name = "GameServer" };
			thread.Start();
		}

		public void Stop()
		{
			if (listener.IsListening)
			{
				listener.Stop();
			}
		}

		public void Dispose()
		{
			Stop();
			listener.Close();
		}

		public Dictionary<string, string> Settings
		{
			get
			{
				lock (fileLock)
				{
					return (File.Exists(SettingsFile) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(SettingsFile)) : null)
						?? new Dictionary<string, string>();
				}
			}
		}

		public void SetSetting(string key, string value)
		{
			lock (fileLock)
			{
				var settings = Settings;
				settings[key] = value;
				File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(settings, Formatting.Indented));
			}
		}

		public List<string> SignUps
		{
			get
			{
				lock (fileLock)
				{
					return File.Exists(SignUpsFile)
						? File.ReadAllLines(SignUpsFile).Where(l => l.Length > 0).ToList()
						: new List<string>();
				}
			}
		}

		private void serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
				{
					return;
				}

				try
				{
					answer(context);
				}
				catch (Exception ex)
				{
					write(context.Response, 500, JsonConvert.SerializeObject(new { error = ex.Message }));
				}
			}
		}

		private void answer(HttpListenerContext context)
		{
			var request = context.Request;
			var path = request.Url.AbsolutePath.Trim('/');

			if (request.HttpMethod == "GET" && path == "ping")
			{
				write(context.Response, 200, "pong");
			}
			else if (request.HttpMethod == "GET" && path == "settings")
			{
				write(context.Response, 200, JsonConvert.SerializeObject(Settings));
			}
			else if (request.HttpMethod == "POST" && path == "signup")
			{
				string body;
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}
				var fields = JsonConvert.DeserializeObject<Dictionary<string, string>>(body) ?? new Dictionary<string, string>();
				string email;
				fields.TryGetValue("email", out email);
				write(context.Response, 200, JsonConvert.SerializeObject(signUp(email)));
			}
			else
			{
				write(context.Response, 404, "not found");
			}
		}

		private object signUp(string email)
		{
			email = (email ?? "").Trim();
			if (email.Length == 0 || !email.Contains("@"))
			{
				return new { success = false, errors = new[] { "Invalid email address" } };
			}

			lock (fileLock)
			{
				if (SignUps.Any(e => string.Equals(e, email, StringComparison.OrdinalIgnoreCase)))
				{
					return new { success = false, errors = new[] { AlreadyAdded } };
				}
				File.AppendAllText(SignUpsFile, email + "\n");
			}
			return new { success = true, errors = new string[0] };
		}

		private static void write(HttpListenerResponse response, int status, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = "application/json";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.OutputStream.Close();
		}
	}
}

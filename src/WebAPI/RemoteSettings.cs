using System.Collections.Generic;

namespace WebAPI
{
	// The settings the game server hands out (message of the day, latest version, promo texts and links, ...).
	// Until they are loaded, or with no server, every key answers the caller's default.
	public static class RemoteSettings
	{
		private static Dictionary<string, string> settings = new Dictionary<string, string>();

		public static void Load(Dictionary<string, string> loaded)
		{
			settings = loaded ?? new Dictionary<string, string>();
		}

		public static string Get(string key, string defaultValue)
		{
			string value;
			return settings.TryGetValue(key, out value) && value != null ? value : defaultValue;
		}
	}
}

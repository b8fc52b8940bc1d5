using System.Collections.Generic;
using FullSerializer;

// What the game keeps outside the save slots (DOE_Settings001.dat): the game server's address,
// the promos the player turned down, the slot played last.
[System.Serializable]
[fsObject(Processor = typeof(SerializableProcessor))]
public class AppSettings : ISerializable
{
	// the server's address when neither the settings file nor GAME_SERVER_URL gives one: this machine
	public const string DefaultServerUrl = "http://127.0.0.1:8787/";
	public const string ServerUrlVariable = "GAME_SERVER_URL";

	public string ServerUrl;
	public List<PromoUI.PromoType> ClearedPromos;
	public int LastSlot;

	public AppSettings()
	{
		ClearedPromos = new List<PromoUI.PromoType>();
		LastSlot = -1;
	}

	// the environment variable wins over the file, the file over the default
	public string Server
	{
		get
		{
			var url = System.Environment.GetEnvironmentVariable(ServerUrlVariable);
			if (string.IsNullOrEmpty(url))
			{
				url = string.IsNullOrEmpty(ServerUrl) ? DefaultServerUrl : ServerUrl;
			}
			return url.EndsWith("/") ? url : url + "/";
		}
	}

	public void OnSerializing()
	{
	}

	public void OnDeserialized()
	{
		if (ClearedPromos == null)
		{
			ClearedPromos = new List<PromoUI.PromoType>();
		}
	}
}

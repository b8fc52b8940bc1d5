/*
 * Shows a message-of-the-day panel whose content comes from version data and web settings. It is
 * recomputed on start, when web settings load and on each scene load. If the build's revision is
 * older than the version_latest setting, it shows a localized update notice. Otherwise, when
 * motd_enabled is "1", it shows the motd_header and motd_message settings. In both cases
 * {curr_version} and {latest_version} are substituted. In every other case the panel stays hidden.
 */
using GameEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public class MOTDUI : MonoBehaviour
{
	#region Private Fields
	
	[SerializeField] private GameObject MainPanel;
	[SerializeField] private TextMeshProUGUI Header;

	[SerializeField] private TextMeshProUGUI Message;
	#endregion	

	#region Monobehaviours Messages

	private void OnEnable()
	{
		Events.instance.AddListener<WebSettingsLoaded>(onWebSettingsLoaded);
		Events.instance.AddListener<LoadSceneEvent>(onSceneLoaded);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<WebSettingsLoaded>(onWebSettingsLoaded);
		Events.instance.RemoveListener<LoadSceneEvent>(onSceneLoaded);
	}

	private void Start()
	{
		updateMOTD();

		if(MainPanel)
		{
			// use this just to have a click anim
			MainPanel.AddComponent<ButtonAnimation>();
		}		
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Treats the last space-separated word as the version, so "Beta 1.2" gives 1.2. An empty last
	/// word (for example after a trailing space) gives 0.0. A lone number such as "3" becomes
	/// "3.0", because System.Version needs at least a major and a minor part.
	/// </summary>
	private Version parseStringVersion(string value)
	{
		string last = value.Split(' ').Last();

		if(string.IsNullOrEmpty(last))
		{
			return new Version("0.0");
		}
		else if(last.Split('.').Count() == 1)
		{
			return new Version(last + ".0");
		}
		else
		{
			return new Version(last);
		}
	}

	private string currVersionString
	{
		get { return AssetFinder.Version.Revision; }
	}

	private Version currVersion
	{
		get { return parseStringVersion(currVersionString); }
	}

	private string latestVersionString
	{
		// Defaults to the current revision, so when the setting is absent both versions compare
		// equal and no update is reported.
		get { return GameState.instance.GetSetting("version_latest", currVersionString); }
	}

	private Version latestVersion
	{
		get { return parseStringVersion(latestVersionString); }
	}

	private bool isUpdateAvailable
	{
		// Compares the versions numerically, part by part. For example, 1.2 against 1.10 counts as
		// older because 2 < 10, so the update notice is shown.
		get { return GameState.instance != null && currVersion.CompareTo(latestVersion) < 0; }
	}

	private bool motdEnabled
	{
		get { return GameState.instance != null && GameState.instance.GetSetting("motd_enabled","0") == "1"; }
	}

	private string replaceTokens(string str)
	{
		// Each token is replaced everywhere in the string. Text without tokens comes back
		// unchanged.
		Dictionary<string, string> tokens = new Dictionary<string, string>();
		tokens.Add("{curr_version}", currVersionString);
		tokens.Add("{latest_version}", latestVersionString);

		foreach (KeyValuePair<string, string> kvp in tokens)
		{
			str = str.Replace(kvp.Key, kvp.Value);
		}

		return str;
	}

	#endregion

	#region Event Handlers

	private void onWebSettingsLoaded(WebSettingsLoaded e)
	{
		updateMOTD();
	}

	private void onSceneLoaded(LoadSceneEvent e)
	{
		updateMOTD();
	}

	#endregion

	#region Public Methods

	private void updateMOTD()
	{		
		// Hidden first, so the panel stays off when neither branch applies.
		MainPanel.SetActive(false);

		if(isUpdateAvailable)
		{
			MainPanel.SetActive(true);

			Header.text = replaceTokens(I2.Loc.ScriptLocalization.code_motd_header);

			Message.text = replaceTokens(I2.Loc.ScriptLocalization.code_motd_message);	
		}
		else if(motdEnabled)
		{
			Header.text = replaceTokens(GameState.instance.GetSetting("motd_header", ""));

			Message.text = replaceTokens(GameState.instance.GetSetting("motd_message", ""));

			// Shown only when both the substituted header and the substituted message are
			// non-empty.
			MainPanel.SetActive(!string.IsNullOrEmpty(Header.text) && !string.IsNullOrEmpty(Message.text));
		}
	}

	#endregion
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// A scripted scene read from a text asset in Resources/Cutscenes/ (YAML, named after the cutscene's id).
// The words of line n are the localization term cutscene_{ID}_{n}; a line says who speaks and where the camera,
// the faces and the aims go.
public class Cutscene
{
	public enum Team
	{
		None,
		Player,
		Enemy,
		Boss,
		NPC
	}

	public enum Member
	{
		None,
		First
	}

	public class Line
	{
		public class Character
		{
			public Team Team { get; set; }
			public Member Member { get; set; }
		}

		public Character Speaker { get; set; }
		public Character Face { get; set; }
		public Character Aim { get; set; }
		public CameraFollow.State Camera { get; set; }
		public float PanTime { get; set; }
		public GameEvents.ShowMessageEvent.Type Type { get; set; }
		public SoundGameEffects.Type Clip { get; set; }
		public string Animate { get; set; }
		public float Delay { get; set; }

		public Line()
		{
			Speaker = new Character();
			PanTime = 1f;
		}
	}

	public string ID { get; set; }
	public List<Line> Lines { get; set; }

	public Cutscene()
	{
		Lines = new List<Line>();
	}

	public static Cutscene New(string id)
	{
		var asset = AssetFinder.AllCutsceneAssets.FirstOrDefault(a => a.name == id);
		if (asset == null)
		{
			Debug.LogWarningFormat("no cutscene {0}", id);
			return null;
		}

		var cutscene = Utils.DeserializeResource<Cutscene>(asset) ?? new Cutscene();
		cutscene.ID = id;
		return cutscene;
	}

	// a cutscene scene's own script is named after the scene
	public static Cutscene New(Mission mission)
	{
		return New(mission.SceneName);
	}
}

/*
 * Runs the intro scene. SetupMission builds a one-room mission inside boundsCollider, startScene
 * places the sub at startCam and raises the scene-start event, and StartMonitoring tweens the sub
 * toward stopCam while revealLine types out localized lines. Confirm presses and advance-cutscene
 * events both go to onClick, which either finishes the line being typed or moves to the next one.
 * When the index passes the last line, GameManager's IntroComplete flag is set. The sub tween is
 * paused and resumed with the game's pause state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using Random = UnityEngine.Random;

#pragma warning disable CS0649
public class IntroManager : MissionManagerStatic
{
	/// <summary>
	/// Only the count and the lengths of Lines are read here; the text shown on screen comes from
	/// localization keys built from the line index.
	/// </summary>
	public class IntroLines
	{
		public string[] Lines { get; set; }
	}

	[SerializeField] private BoxCollider2D boundsCollider;
	[SerializeField] private Transform parent;
	[SerializeField] private MissionAsset missionAsset;

	[SerializeField] private Transform startCam;
	[SerializeField] private Transform stopCam;
	[SerializeField] private TextMeshProUGUI lineDisplay;
	[SerializeField] private Transform sub;

	private IntroLines lines;
	private int lineIndex;
	private bool completed;
	private Tween subTween;
	private string currentLine;
	private bool isLineDisplaying;

	private void Update()
	{
		if (InputConsolidated.IsButtonDown("Confirm", InputConsolidated.InputLayer.Game))
		{
			onClick();
		}

		if (GameManager.IsPaused)
		{
			if (subTween != null && subTween.IsPlaying())
			{
				subTween.Pause();
			}
		}
		else if (subTween != null && !subTween.IsPlaying())
		{
			subTween.Play();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		GameEvents.Events.instance.AddListener<GameEvents.AdvanceCutsceneEvent>(onAdvanceCutscene);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		GameEvents.Events.instance.RemoveListener<GameEvents.AdvanceCutsceneEvent>(onAdvanceCutscene);
		// Kills the sub tween, which was given this object as its id.
		DOTween.Kill(this);
	}

	public override Vector2 MapSize => boundsCollider.size;
	public override Bounds LevelBounds => boundsCollider.bounds;
	public override Bounds SpawnBounds => boundsCollider.bounds;
	public override int NumberOfRooms => 1;
	public override Vector3 MapCenter => boundsCollider.offset;
	public override Vector3 MapOrigin => boundsCollider.offset;
	public override IEnumerable<Transform> RoomObjects => null;
	public override GameObject LevelParent => parent.gameObject;

	/// <summary>
	/// A null yield separates each stage, so the setup work is spread over several frames.
	/// </summary>
	public override IEnumerator SetupMission()
	{
		this.lines = Utils.DeserializeResource<IntroLines>(AssetFinder.IntroLines);

		yield return null;

		this.mission = new MissionBuilder
		{
			ThemeAsset = AssetFinder.AllThemes.First(t => t.ID == "gray_green_walls"),
			Asset = this.missionAsset,
		}.Mission;

		this.mission.DifficultyLevel = Mission.Difficulty.Easy;
		this.mission.EncounterOutcome = new MissionEncounter.ScriptOutcome();
		
		this.room = createRoom(this.mission, this.map);

		yield return null;

		this.spawner.SpawnElements(this.mission, this.room);

		yield return null;
		
		tileBackground();

		yield return null;
		themeMission(this.mission);
	}

	public override void StartMonitoring()
	{
		if (this.sub && this.stopCam)
		{
			this.subTween = this.sub.DOMoveY(stopCam.position.y, this.moveTime).SetId(this);
		}
		
		if (this.lines != null && this.lines.Lines.Length > 0)
		{
			StartCoroutine(this.revealLine());
		}
	}

	protected override void startScene()
	{
		GameEvents.Events.instance.Raise(new GameEvents.ClearLoadingEvent());
		GameEvents.Events.instance.Raise(new GameEvents.LockCameraEvent() { Locked = false });

		if (this.sub && this.startCam)
		{
			this.sub.transform.position = this.startCam.position;
			GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent() { Target = this.sub });
		}

		GameEvents.Events.instance.Raise(new GameEvents.SceneStartEvent());
	}

	protected override void spawnTeam()
	{
	}

	protected override void startBattle()
	{
	}

	/// <summary>
	/// Each pass waits one second, then forces a mesh update so that textInfo counts the new text.
	/// It reveals one character every two frames, or every five frames for a space, holding while
	/// the game is paused and stopping early once onClick sets completed. Three seconds after the
	/// line is fully shown it is hidden, and onClick advances only if no click has already moved
	/// lineIndex past shownIndex.
	/// </summary>
	private IEnumerator revealLine()
	{
		this.updateLine();

		this.lineDisplay.maxVisibleCharacters = 0;

		while (this.lineIndex < this.lines.Lines.Length)
		{
			this.completed = false;

			yield return new WaitForSeconds(1.0f);

			this.lineDisplay.ForceMeshUpdate();
			SoundManager.PlayClip(SoundEffects.Type.TextCrawl);

			this.isLineDisplaying = true;
			var shownIndex = this.lineIndex;

			for (var i = 0; i < this.lineDisplay.textInfo.characterCount; i++)
			{
				while (GameManager.IsPaused)
				{
					yield return null;
				}

				if (this.completed)
				{
					break;
				}

				var charInfo = this.lineDisplay.textInfo.characterInfo[i];
				this.lineDisplay.maxVisibleCharacters = charInfo.index + 1;

				if (charInfo.character == ' ')
				{
					yield return null;
					yield return null;
					yield return null;
					yield return null;
					yield return null;
				}
				else
				{
					yield return null;
					yield return null;
				}
			}

			this.isLineDisplaying = false;
			this.completed = true;

			yield return new WaitForSeconds(3.0f);

			this.lineDisplay.maxVisibleCharacters = 0;
			if (this.lineIndex == shownIndex)
			{
				this.onClick();
			}
		}
	}

	private float? _moveTime;

	/// <summary>
	/// Cached after the first read. The value is 10 seconds plus, for each line, 0.05 seconds per
	/// character and one more second; lines of 40 and 20 characters give 10 + 3 + 2 = 15.
	/// </summary>
	private float moveTime
	{
		get
		{
			if (!_moveTime.HasValue)
			{
				_moveTime = 10.0f;

				foreach (var line in lines.Lines)
				{
					_moveTime += line.Length * 0.05f;
					_moveTime += 1.0f;
				}
			}

			return _moveTime.Value;
		}
	}

	private void onAdvanceCutscene(GameEvents.AdvanceCutsceneEvent e)
	{
		this.onClick();
	}

	/// <summary>
	/// While a line is still being typed, the first call shows it in full and sets completed so
	/// that revealLine's loop breaks. A call made when no line is being typed advances lineIndex.
	/// </summary>
	private void onClick()
	{
		if (this.isLineDisplaying && !this.completed)
		{
			this.lineDisplay.maxVisibleCharacters = this.lineDisplay.textInfo.characterCount;

			this.isLineDisplaying = false;
			this.completed = true;

			return;
		}

		if (!this.isLineDisplaying)
		{
			this.lineIndex++;

			if (this.lines.Lines.Length > this.lineIndex)
			{
				this.updateLine();
			}
			else
			{
				GameManager.instance.IntroComplete = true;
			}
		}
	}

	private void updateLine()
	{
		if (this.lines.Lines.Length > this.lineIndex)
		{
			var key = string.Format("cutscene_intro_{0}", this.lineIndex);
			this.currentLine = I2.Loc.LocalizationManager.GetTermTranslation(key);
			this.lineDisplay.text = this.currentLine;
		}
		
	}
}

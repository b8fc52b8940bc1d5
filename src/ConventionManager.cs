/*
 * Keeps one persistent instance that builds the running convention score from game events and
 * watches for idle input. A non-tutorial StartConventionMissionEvent creates a fresh
 * ConventionScore. Finalize, reward and experience events then append line items while that score
 * exists, and a reset event discards it. A per-frame coroutine counts time without mouse movement,
 * showing the convention video in the convention scene or sending other scenes back to it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConventionManager:MonoBehaviour {
	public static ConventionManager instance;

    [HideInInspector]
    public ConventionScore CurrentScore;

    [HideInInspector]
    public List<ConventionScore> Scoreboard;

    /// <summary>
    /// The first instance survives scene loads. Any later copy destroys its own GameObject and
    /// skips the rest of Awake.
    /// </summary>
    void Awake() {
		if (instance == null) {
			instance=this;
			DontDestroyOnLoad(this.gameObject);
		} else if (instance != this) {
			Destroy(this.gameObject);
			return;
		}
        CurrentScore = null;
    }

    void OnEnable() {
        GameEvents.Events.instance.AddListener<GameEvents.AddMissionExperienceEvent>(onAddMissionExperience);
        GameEvents.Events.instance.AddListener<GameEvents.MissionRewardsFoundEvent>(onMissionRewardsFound);
        GameEvents.Events.instance.AddListener<GameEvents.StartConventionMissionEvent>(onStartConventionMission);
        GameEvents.Events.instance.AddListener<GameEvents.MissionFinalizedEvent>(onMissionFinalized);
        GameEvents.Events.instance.AddListener<GameEvents.ResetConventionGameEvent>(onResetConventionGame);
        GameEvents.Events.instance.AddListener<GameEvents.ConventionVideoEvent>(onConventionVideo);
    }

	void OnDisable() {
        GameEvents.Events.instance.RemoveListener<GameEvents.AddMissionExperienceEvent>(onAddMissionExperience);
        GameEvents.Events.instance.RemoveListener<GameEvents.MissionRewardsFoundEvent>(onMissionRewardsFound);
        GameEvents.Events.instance.RemoveListener<GameEvents.StartConventionMissionEvent>(onStartConventionMission);
        GameEvents.Events.instance.RemoveListener<GameEvents.MissionFinalizedEvent>(onMissionFinalized);
        GameEvents.Events.instance.RemoveListener<GameEvents.ResetConventionGameEvent>(onResetConventionGame);
        GameEvents.Events.instance.RemoveListener<GameEvents.ConventionVideoEvent>(onConventionVideo);
	}

    void Start() {
        StartCoroutine(watchActivity());
    }

    /// <summary>
    /// Mouse movement resets the idle timer and hides a playing video. In the convention scene,
    /// once idle time reaches 30 s the show event is raised on every later frame until the mouse
    /// moves. Elsewhere the scene load is raised the same way on every frame from 150 s.
    /// </summary>
    IEnumerator watchActivity() {
        float convention_timeout = 30f;
        float arena_timeout = 150f;
        float currentTimeout = 0f;
        while(true){
            if (InputConsolidated.HasMouseMoved()) {
                currentTimeout = 0;
                if (isVideoPlaying) {
                    GameEvents.Events.instance.Raise(new GameEvents.ConventionVideoEvent(){Show=false});
                }
            } else {
                currentTimeout+=Time.deltaTime;
            }
            if (GameManager.IsConventionScene) {
                if (currentTimeout>=convention_timeout) {
                    GameEvents.Events.instance.Raise(new GameEvents.ConventionVideoEvent(){Show=true});
                }
            } else {
                if (currentTimeout >= arena_timeout) {
                    GameEvents.Events.instance.Raise(new GameEvents.LoadSceneEvent(){Name="Convention"});
                }
            }
            yield return null; 
        }
    }

    /// <summary>
    /// Mirrors the last ConventionVideoEvent, including the ones this class raises, so the watcher
    /// knows whether there is a video to hide.
    /// </summary>
    bool isVideoPlaying = false;
    void onConventionVideo(GameEvents.ConventionVideoEvent e) {
        isVideoPlaying = e.Show;
    }

    void onStartConventionMission(GameEvents.StartConventionMissionEvent e) {
        Debug.LogFormat("StartConventionMission {0} and is tutorial {1}",e.Mission.MissionType,e.Mission.IsTutorial);
        if (!e.Mission.IsTutorial) {
            this.CurrentScore = new ConventionScore();
        }
    }

    void onMissionFinalized(GameEvents.MissionFinalizedEvent e) {
        if (this.CurrentScore == null || e.Mission.IsTutorial) {
            return;
        }
        CurrentScore.AddScoreItem(e.Mission);
    }

    void onMissionRewardsFound(GameEvents.MissionRewardsFoundEvent e) {
        // Tutorials are excluded. The start and finalize handlers test the event's mission, while
        // the reward and experience handlers test GameState.CurrentMission.
        if (this.CurrentScore == null || GameState.CurrentMission.IsTutorial) {
            return;
        }
        foreach(var reward in e.LootFound) {
            CurrentScore.AddScoreItem(reward);
        }
    }

    void onAddMissionExperience(GameEvents.AddMissionExperienceEvent e) { 
        if (this.CurrentScore == null || GameState.CurrentMission.IsTutorial) {
            return;
        }
        foreach(var exp in e.Mission.Experiences.Values) {
            CurrentScore.AddScoreItem(exp);
        }
    }

    void onResetConventionGame(GameEvents.ResetConventionGameEvent e) {
        this.CurrentScore = null;
    }
}

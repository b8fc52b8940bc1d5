/*
 * Sets up the mission for the current scene, asks for cutscene 06_finale when monitoring starts,
 * and raises a load of the Base scene when the dialog ends or Advance is pressed. After the base
 * setup, each boss that has a scene object is taken out of its battle pose and rotated. Half a
 * second later the camera is initialized.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using GameEvents;

public class FinaleManager : CutsceneMissionManager {

    [SerializeField]
    private ThemeAsset themeAsset;

    private void Update() {
        if (InputConsolidated.IsButtonDown("Advance", InputConsolidated.InputLayer.Game)) {
            onEndCinematic();
        }
    }

    protected override void OnEnable() {
        base.OnEnable();

        Events.instance.AddListener<CinematicDialogEndEvent>(onCinematicDialogEnd);
    }

    protected override void OnDisable() {
        base.OnDisable();

        Events.instance.RemoveListener<CinematicDialogEndEvent>(onCinematicDialogEnd);
    }

    private void onCinematicDialogEnd(CinematicDialogEndEvent e) {
        onEndCinematic();
    }

    private void onEndCinematic() {
        Events.instance.Raise(new LoadSceneEvent() { Name = "Base" });
    }

    public override void StartMonitoring() {
        Events.instance.Raise(new ShowCutsceneEvent() { ID = "06_finale" });
    }

    public override IEnumerator SetupMission() {
        mission = new MissionBuilder() {
            ThemeAsset = themeAsset,
            Asset = AssetFinder.AllMissions.FirstOrDefault((m) => { return m.Scene.Name == GameManager.CurrentSceneName; })
        }.Mission;

        mission.DifficultyLevel = Mission.Difficulty.Easy;

        updateLightColor(Utils.GetHexColor("9195E88E"));

        yield return StartCoroutine(base.SetupMission());

        // This runs only after the awaited base setup coroutine has finished. It clears IsInBattle
        // and turns each boss 270 degrees about the Z axis.
        foreach (Character b in bosses) {
            if (b.Object != null) {
                b.Object.GetComponent<ICharacterAnimation>().SetBool("IsInBattle", false);
                b.Object.transform.Rotate(Vector3.forward, 270f);
            }
        }

        yield return new WaitForSeconds(0.5f);
        initializeCamera();
    }

    /// <summary>
    /// Empty, so every animate value is ignored in this scene.
    /// </summary>
    protected override void animate(string value) {
    }
}

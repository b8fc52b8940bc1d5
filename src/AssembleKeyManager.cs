/*
 * Sets up the mission for the current scene, asks for cutscene 04_assemble_key when monitoring
 * starts, and raises a load of the Base scene once the dialog ends or Advance is pressed. The two
 * animate values handled here both act on the last enemy.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using GameEvents;

public class AssembleKeyManager : CutsceneMissionManager {

    [SerializeField]
    private ThemeAsset themeAsset;

    private void Update() {
        // This is checked every frame, so a press skips the rest of the dialog and raises the same
        // Base load as the dialog end.
        if (InputConsolidated.IsButtonDown("Advance", InputConsolidated.InputLayer.Game)) {
            onEndCinematic();
        }
    }

    /// <summary>
    /// Pads the map size by 20 on each axis, so a 30 by 20 map gives 50 by 40.
    /// </summary>
    protected override Vector2 mapSizeBuffer {
        get { return new Vector2(mapSize.x + 20f, mapSize.y + 20f); }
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
        Events.instance.Raise(new LoadSceneEvent() { Name = "Base"});
    }

    public override void StartMonitoring() {
        Events.instance.Raise(new ShowCutsceneEvent() { ID="04_assemble_key" });
    }

    public override IEnumerator SetupMission() {
        // Picks the first mission asset whose scene name equals the current scene; with no match
        // the asset is null.
        mission = new MissionBuilder() {
            ThemeAsset = themeAsset,
            Asset = AssetFinder.AllMissions.FirstOrDefault((m) => { return m.Scene.Name == GameManager.CurrentSceneName; })
        }.Mission;

        mission.DifficultyLevel = Mission.Difficulty.Easy;

        updateLightColor(Utils.GetHexColor("9195E88E"));

        yield return StartCoroutine(base.SetupMission());

        yield return new WaitForSeconds(0.5f);
        initializeCamera();
    }

    protected override void animate(string value) {
        if (value == "skull") {
            // Takes the last entry, so there must be at least one enemy, because Last throws on an
            // empty list.
            Character skull = enemies.Last();
            skull.Activated = true;
            Events.instance.Raise(new TurretActivatedEvent() { Character = skull });
        } else if (value == "skullsouth") {
            Character skull = enemies.Last();
            Events.instance.Raise(new FaceDirectionEvent() { Character = skull, Direction = new Vector3(0, -1f) });
        }
    }
}

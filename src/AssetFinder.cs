/*
 * Loads game assets from Unity Resources folders on demand and keeps each result in a private
 * static field. The first read of a property pays the load cost, and later reads return the cached
 * array or object. Reset clears most of those caches so the next read loads again. The coroutines
 * LoadTitleAssets, LoadBaseAssets, LoadAllAssets and LoadScenes only read properties, spreading
 * the reads over frames with yield return null; LoadSerializedAssets instead calls setup methods
 * on other types and then raises an event. Returned arrays and lists are the cached instances
 * themselves, so a caller that changes one changes it for every later reader.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameEvents;
using System.Linq;
using System.Diagnostics;

/*
 * Location (and access) of all resource-based assets.
 */

public static class AssetFinder
{
    /// <summary>
    /// Sets the listed caches back to null, which each getter treats as not yet loaded, so the next
    /// read calls Resources again. allCompanions, allGameScenes, version, gameSoundEffects,
    /// uiSoundEffects, prefabEffects, credits and introLines are not in this list and keep whatever
    /// they already hold.
    /// </summary>
    public static void Reset() {
        allMissionEncounterScripts = null;
        allCutsceneAssets = null;
        allObjectiveEncounterScripts = null;
        allCursors = null;
        allThemes = null;
        allWindows = null;
        allWindowEffects = null;
        allWindowRubble = null;
        allMusic = null;
        allStatEffects = null;
        allFacilities = null;
        allAlertLevels = null;
        allSubs = null;
        allLootDrops = null;
        allCharacters = null;
        allNPCs = null;
        allCharacterLevelUps = null;
        allVoices = null;
        allFactions = null;
        allEnemyGroupings = null;
        allStatusEffects = null;
        allEquipment = null;
        allTierCompareAssets = null;
        allEnvironment = null;
        allInteractions = null;
        allSkills = null;
        allRoomSets = null;
        allRooms = null;
        allElementsSets = null;
        allMissions = null;
        allDiffifulties = null;
        allObjectives = null;
        allObjectiveRewards = null;
        allQuestItems = null;
        allScenarios = null;
        allZones = null;
        allMapAreaTypes = null;
        allMissionTypes = null;
        allCharacterClasses = null;
        allWeaponClasses = null;
        allStats = null;
        allCoverIndicators = null;
        allAmmoHelp = null;
        allTutorials = null;
        allBarks = null;
        allRandomNames = null;
        allSpecials = null;
        allJoysticks = null;
        allJoystickGlyphs = null;
        allAchievements = null;
        allCharacterNavigation = null;
    }
    
    /// <summary>
    /// Waits one frame, reads AllGameScenes so its list is built if it is not yet cached, then
    /// waits one more frame before finishing. AllGameScenes is not cleared by Reset, so after the
    /// first run this read returns the existing list without loading.
    /// </summary>
    public static IEnumerator LoadScenes()
    {
        yield return null;
        var scene = AllGameScenes;
        yield return null;
    }

    /// <summary>
    /// Reads a fixed set of properties one after another, yielding a frame between reads so each
    /// Resources.LoadAll call lands in its own frame. A property that is already cached returns at
    /// once, so a repeat run does little besides wait frames.
    /// </summary>
    public static IEnumerator LoadTitleAssets()
    {
        // The stopwatch keeps running across the yields, so the logged time covers the frames
        // waited as well as the load work.
        var watch = new Stopwatch();
        watch.Start();

        // All zones, for environments and missions.
        var z = AllZones;
        yield return null;

        // Each read runs the property getter, which loads and caches the array when its field is
        // null; the local only receives the result.
        var e = AllEquipment;
        yield return null;

        var v = AllVoices;
        yield return null;

        var cs = AllCharacters;
        yield return null;

        var s = AllSkills;
        yield return null;

        var sb = AllSubs;
        yield return null;

        var wr = AllWindowRubble;
        yield return null;

        var we = AllWindowEffects;
        yield return null;

        var mo = AllObjectives;
        yield return null;

        // No yield follows this last read, so it loads in the same frame in which the stopwatch
        // stops and the timing is logged.
        var cc = AllCharacterClasses;
        watch.Stop();

        UnityEngine.Debug.LogFormat("LoadingBM AssetFinder LoadTitleAssets in {0} ms", watch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Same frame-by-frame pattern as LoadTitleAssets over a different set of properties. The two
    /// sets share no property, and no getter here depends on another, so the two coroutines can run
    /// in either order.
    /// </summary>
    public static IEnumerator LoadBaseAssets()
    {
        var watch = new Stopwatch();
        watch.Start();

        var mat = AllMapAreaTypes;
        yield return null;

        var f = AllFacilities;
        yield return null;

        var wc = AllWeaponClasses;
        yield return null;

        var pst = AllStats;
        yield return null;

        var se = AllStatEffects;
        yield return null;

        var ah = AllAmmoHelp;
        yield return null;

        var tca = AllTierCompareAssets;
        yield return null;

        var sta = AllStatusEffects;
        yield return null;

        var ore = AllObjectiveRewards;
        yield return null;

        var fa = AllFactions;
        yield return null;

        var clu = AllCharacterLevelUps;
        yield return null;

        var qi = AllQuestItems;
        yield return null;

        var ma = AllMissions;
        watch.Stop();

        UnityEngine.Debug.LogFormat("LoadingBM AssetFinder LoadBaseAssets in {0} ms", watch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Uses reflection to run the getter of every public property of this class, one property per
    /// frame, so every lazy cache gets filled without naming each one. As the class is static,
    /// every property is static and GetValue is given a null target. Type.GetProperties does not
    /// promise any order, so which asset loads in which frame is not fixed.
    /// </summary>
    public static IEnumerator LoadAllAssets()
    {
        var watch = new Stopwatch();
        watch.Start();

        System.Type findType = typeof(AssetFinder);
        // The loop covers the single-asset properties such as Version, Credits and IntroLines and
        // the array properties alike, including AlLootDrops and AllCompanions, which no other
        // loader here reads.
        foreach (var pinfo in findType.GetProperties())
        {
            // Invoking the getter is what triggers the load.
            var values = pinfo.GetValue(null, null);
            // A single-asset property whose Resources.Load found nothing returns null, so the
            // guard skips the call for it.
            if (values != null)
            {
                values.ToString();
            }
            // Yields after every property, including ones already cached or returning null, so the
            // coroutine spans at least as many frames as there are public properties.
            yield return null;
        }

        watch.Stop();

        UnityEngine.Debug.LogFormat("LoadingBM AssetFinder LoadAllAssets in {0} ms", watch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Runs setup on other types in a fixed order, Bark, then TutorialBox, then MissionEncounter,
    /// with frame waits between them. RepairAchievementsEvent is raised only after all three calls
    /// have returned.
    /// </summary>
    public static IEnumerator LoadSerializedAssets(){
        // All barks
        Bark.Setup();
        yield return null;

        // A second yield in a row, so two frames pass between Bark.Setup and TutorialBox.Load.
        yield return null;

        // All tutorial boxes.
        TutorialBox.Load();
        yield return null;

        // Again two frames pass before MissionEncounter.Load.
        yield return null;

        MissionEncounter.Load();
        yield return null;
        // Raised in the frame after MissionEncounter.Load with nothing after it, so the coroutine
        // ends as soon as Raise returns.
        Events.instance.Raise(new GameEvents.RepairAchievementsEvent());
    }

    /// <summary>
    /// Null means not yet loaded. Resources.LoadAll returns an empty array, not null, when the
    /// folder holds no matching asset, so an empty result is cached and not retried until Reset
    /// sets the field back to null; every array property below follows this pattern.
    /// </summary>
    private static TextAsset[] allMissionEncounterScripts;
    public static TextAsset[] AllMissionEncounterScripts
    {
        get
        {
            if (allMissionEncounterScripts == null)
            {
                // The path is relative to the project's Resources folders, and LoadAll also picks
                // up matching assets in subfolders of that path.
                allMissionEncounterScripts = Resources.LoadAll<TextAsset>("Encounters/missions");
            }

            return allMissionEncounterScripts;
        }
    }

    private static TextAsset[] allCutsceneAssets;
    public static TextAsset[] AllCutsceneAssets
    {
        get
        {
            if (allCutsceneAssets == null)
            {
                allCutsceneAssets = Resources.LoadAll<TextAsset>("Cutscenes/");
            }

            return allCutsceneAssets;
        }
    }

    private static TextAsset[] allObjectiveEncounterScripts;
    public static TextAsset[] AllObjectiveEncounterScripts
    {
        get
        {
            if (allObjectiveEncounterScripts == null)
            {
                allObjectiveEncounterScripts = Resources.LoadAll<TextAsset>("Encounters/objectives");
            }

            return allObjectiveEncounterScripts;
        }
    }

    private static CustomCursorAsset[] allCursors;
    public static CustomCursorAsset[] AllCursors
    {
        get
        {
            if (allCursors == null)
            {
                allCursors = Resources.LoadAll<CustomCursorAsset>("UI/Cursors/");
            }

            return allCursors;
        }
    }

    private static ThemeAsset[] allThemes;
    public static ThemeAsset[] AllThemes
    {
        get
        {
            if (allThemes == null)
            {
                allThemes = Resources.LoadAll<ThemeAsset>("Themes/Assets/");
            }

            return allThemes;
        }
    }

    private static WindowAsset[] allWindows;
    public static WindowAsset[] AllWindows
    {
        get
        {
            if (allWindows == null)
            {
                allWindows = Resources.LoadAll<WindowAsset>("Themes/Windows/");
            }

            return allWindows;
        }
    }

    private static WindowEffectsAsset[] allWindowEffects;
    public static WindowEffectsAsset[] AllWindowEffects
    {
        get
        {
            if (allWindowEffects == null)
            {
                allWindowEffects = Resources.LoadAll<WindowEffectsAsset>("Themes/WindowEffects/");
            }

            return allWindowEffects;
        }
    }

    /// <summary>
    /// Reached through the AllWindowRubble property, which LoadTitleAssets reads.
    /// </summary>
    private static RubbleTypeAsset[] allWindowRubble;
    public static RubbleTypeAsset[] AllWindowRubble
    {
        get
        {
            if (allWindowRubble == null)
            {
                allWindowRubble = Resources.LoadAll<RubbleTypeAsset>("Themes/WindowRubble/");
            }

            return allWindowRubble;
        }
    }

    private static MusicAsset[] allMusic;
    public static MusicAsset[] AllMusic
    {
        get
        {
            if (allMusic == null)
            {
                allMusic = Resources.LoadAll<MusicAsset>("Scenes/Music/");
            }

            return allMusic;
        }
    }

    private static StatEffectAsset[] allStatEffects;
    public static StatEffectAsset[] AllStatEffects
    {
        get
        {
            if (allStatEffects == null)
            {
                allStatEffects = Resources.LoadAll<StatEffectAsset>("LevelUp/Stat Effects/");
            }

            return allStatEffects;
        }
    }

    private static FacilityAsset[] allFacilities;
    public static FacilityAsset[] AllFacilities
    {
        get
        {
            if (allFacilities == null)
            {
                allFacilities = Resources.LoadAll<FacilityAsset>("Themes/Facilities/");
            }

            return allFacilities;
        }
    }

    private static AlertLevelAsset[] allAlertLevels;
    public static AlertLevelAsset[] AllAlertLevels
    {
        get
        {
            if (allAlertLevels == null)
            {
                allAlertLevels = Resources.LoadAll<AlertLevelAsset>("Missions/Alert Levels/");
            }

            return allAlertLevels;
        }
    }

    private static SubAsset[] allSubs;
    public static SubAsset[] AllSubs
    {
        get
        {
            if (allSubs == null)
            {
                allSubs = Resources.LoadAll<SubAsset>("Missions/Subs/");
            }

            return allSubs;
        }
    }

    private static LootDropAsset[] allLootDrops;
    /// <summary>
    /// Reached as AlLootDrops; its backing field allLootDrops is one of the fields Reset clears.
    /// </summary>
    public static LootDropAsset[] AlLootDrops
    {
        get
        {
            if (allLootDrops == null)
                allLootDrops = Resources.LoadAll<LootDropAsset>("Environment/Loot/");
            return allLootDrops;
        }
    }

    private static CharacterAsset[] allCharacters;
    public static CharacterAsset[] AllCharacters
    {
        get
        {
            if (allCharacters == null)
            {
                allCharacters = Resources.LoadAll<CharacterAsset>("Characters/Assets/");
            }

            return allCharacters;
        }
    }

    private static NPCAsset[] allNPCs;
    public static NPCAsset[] AllNPCs
    {
        get
        {
            if (allNPCs == null)
            {
                allNPCs = Resources.LoadAll<NPCAsset>("Characters/NPC/");
            }

            return allNPCs;
        }
    }

    /// <summary>
    /// Holds CharacterAsset objects like AllCharacters but loads them from the Companions folder
    /// instead; Reset does not clear this field, so once loaded it stays cached for the rest of the
    /// run.
    /// </summary>
    private static CharacterAsset[] allCompanions;
    public static CharacterAsset[] AllCompanions
    {
        get
        {
            if (allCompanions == null)
            {
                allCompanions = Resources.LoadAll<CharacterAsset>("Characters/Companions/");
            }

            return allCompanions;
        }
    }

    private static CharacterLevelUpsAsset[] allCharacterLevelUps;
    public static CharacterLevelUpsAsset[] AllCharacterLevelUps
    {
        get
        {
            if (allCharacterLevelUps == null)
            {
                allCharacterLevelUps = Resources.LoadAll<CharacterLevelUpsAsset>("Characters/LevelUps/");
            }

            return allCharacterLevelUps;
        }
    }

    private static VoicePack[] allVoices;
    public static VoicePack[] AllVoices
    {
        get
        {
            if (allVoices == null)
            {
                allVoices = Resources.LoadAll<VoicePack>("Characters/Voices/");
            }

            return allVoices;
        }
    }

    private static FactionAsset[] allFactions;
    public static FactionAsset[] AllFactions
    {
        get
        {
            if (allFactions == null)
            {
                allFactions = Resources.LoadAll<FactionAsset>("Characters/Factions");
            }

            return allFactions;
        }
    }

    private static EnemyGroupingAsset[] allEnemyGroupings;
    public static EnemyGroupingAsset[] AllEnemyGroupings
    {
        get
        {
            if (allEnemyGroupings == null)
            {
                allEnemyGroupings = Resources.LoadAll<EnemyGroupingAsset>("Characters/Enemies");
            }

            return allEnemyGroupings;
        }
    }

    private static CharacterStatusAsset[] allStatusEffects;
    public static CharacterStatusAsset[] AllStatusEffects
    {
        get
        {
            if (allStatusEffects == null)
            {
                allStatusEffects = Resources.LoadAll<CharacterStatusAsset>("Characters/Status/");
            }

            return allStatusEffects;
        }
    }

    private static EquipmentAsset[] allEquipment;
    public static EquipmentAsset[] AllEquipment
    {
        get
        {
            if (allEquipment == null)
            {
                allEquipment = Resources.LoadAll<EquipmentAsset>("Equipment/");
            }

            return allEquipment;
        }
    }

    private static TierCompareAsset[] allTierCompareAssets;
    public static TierCompareAsset[] AllTierCompareAssets
    {
        get
        {
            if (allTierCompareAssets == null)
            {
                allTierCompareAssets = Resources.LoadAll<TierCompareAsset>("UI/Comparisons/");
            }

            return allTierCompareAssets;
        }
    }

    /// <summary>
    /// The cached array is built from two folders, not one.
    /// </summary>
    private static EnvironmentAsset[] allEnvironment;
    public static EnvironmentAsset[] AllEnvironment
    {
        get
        {
            if (allEnvironment == null)
            {
                // Clutter entries are added first and Cover entries after them, so an index into
                // the result depends on how many clutter assets exist. For example, with 4 clutter
                // and 2 cover assets, indexes 0 to 3 are clutter and 4 to 5 are cover.
                var environment = new List<EnvironmentAsset>();

                environment.AddRange(Resources.LoadAll<EnvironmentAsset>("Environment/Clutter/"));
                environment.AddRange(Resources.LoadAll<EnvironmentAsset>("Environment/Cover/"));

                // If both folders are empty this caches an empty array, which is not null, so
                // neither folder is read again until Reset.
                allEnvironment = environment.ToArray();
            }

            return allEnvironment;
        }
    }

    private static InteractionAsset[] allInteractions;
    public static InteractionAsset[] AllInteractions
    {
        get
        {
            if (allInteractions == null)
            {
                allInteractions = Resources.LoadAll<InteractionAsset>("Interactions/");
            }

            return allInteractions;
        }
    }

    private static SkillAsset[] allSkills;
    public static SkillAsset[] AllSkills
    {
        get
        {
            if (allSkills == null)
            {
                allSkills = Resources.LoadAll<SkillAsset>("LevelUp/Skills/");
            }

            return allSkills;
        }
    }

    private static RoomSetAsset[] allRoomSets;
    public static RoomSetAsset[] AllRoomSets
    {
        get
        {
            if (allRoomSets == null)
            {
                allRoomSets = Resources.LoadAll<RoomSetAsset>("Themes/RoomSets");
            }

            return allRoomSets;
        }
    }

    private static RoomAsset[] allRooms;
    public static RoomAsset[] AllRooms
    {
        get
        {
            if (allRooms == null)
            {
                allRooms = Resources.LoadAll<RoomAsset>("Themes/Rooms");
            }

            return allRooms;
        }
    }

    private static RoomElementsAsset[] allElementsSets;
    public static RoomElementsAsset[] AllElementsSets
    {
        get
        {
            if (allElementsSets == null)
            {
                allElementsSets = Resources.LoadAll<RoomElementsAsset>("Environment/Elements");
            }

            return allElementsSets;
        }
    }

    /// <summary>
    /// Held as a List of the ISceneData interface rather than an array. Reset never clears it, and
    /// every reader gets this same list, so anything added to or removed from it changes the cache
    /// for all later readers.
    /// </summary>
    private static List<ISceneData> allGameScenes;
    public static List<ISceneData> AllGameScenes
    {
        get
        {
            if (allGameScenes == null)
            {
                allGameScenes = new List<ISceneData>();
                // Resources.LoadAll needs a concrete asset type, so SceneData objects are loaded
                // and then cast to the interface.
                allGameScenes.AddRange(Resources.LoadAll<SceneData>("Scenes/Static").Cast<ISceneData>());
            }

            return allGameScenes;
        }
    }

    private static MissionAsset[] allMissions;
    public static MissionAsset[] AllMissions
    {
        get
        {
            if (allMissions == null)
            {
                allMissions = Resources.LoadAll<MissionAsset>("Missions/MissionAssets");
            }

            return allMissions;
        }
    }

    private static DifficultyAsset[] allDiffifulties;
    public static DifficultyAsset[] AllDiffifulties
    {
        get
        {
            if (allDiffifulties == null)
            {
                allDiffifulties = Resources.LoadAll<DifficultyAsset>("Missions/Difficulty");
            }

            return allDiffifulties;
        }
    }

    private static ObjectiveAsset[] allObjectives;
    public static ObjectiveAsset[] AllObjectives
    {
        get
        {
            if (allObjectives == null)
            {
                allObjectives = Resources.LoadAll<ObjectiveAsset>("Missions/Objectives/");
            }

            return allObjectives;
        }
    }

    private static ObjectiveRewardAsset[] allObjectiveRewards;
    public static ObjectiveRewardAsset[] AllObjectiveRewards
    {
        get
        {
            if (allObjectiveRewards == null)
            {
                allObjectiveRewards = Resources.LoadAll<ObjectiveRewardAsset>("Missions/Reward Types/");
            }

            return allObjectiveRewards;
        }
    }

    private static QuestItemAsset[] allQuestItems;
    public static QuestItemAsset[] AllQuestItems
    {
        get
        {
            if (allQuestItems == null)
            {
                allQuestItems = Resources.LoadAll<QuestItemAsset>("Missions/Quest Items/");
            }

            return allQuestItems;
        }
    }

    private static ScenarioAsset[] allScenarios;
    public static ScenarioAsset[] AllScenarios
    {
        get
        {
            if(allScenarios == null)
            {
                allScenarios = Resources.LoadAll<ScenarioAsset>("Missions/Scenarios/");
            }

            return allScenarios;
        }
    }

    private static ZoneAsset[] allZones;
    public static ZoneAsset[] AllZones
    {
        get
        {
            if (allZones == null)
            {
                allZones = Resources.LoadAll<ZoneAsset>("Missions/Zones");
            }

            return allZones;
        }
    }

    private static MapAreaTypeAsset[] allMapAreaTypes;
    public static MapAreaTypeAsset[] AllMapAreaTypes
    {
        get
        {
            if (allMapAreaTypes == null)
            {
                allMapAreaTypes = Resources.LoadAll<MapAreaTypeAsset>("Missions/MapAreaTypes");
            }

            return allMapAreaTypes;
        }
    }

    private static MissionTypeAsset[] allMissionTypes;
    public static MissionTypeAsset[] AllMissionTypes
    {
        get
        {
            if (allMissionTypes == null)
            {
                allMissionTypes = Resources.LoadAll<MissionTypeAsset>("Missions/MissionTypes");
            }

            return allMissionTypes;
        }
    }

    private static CharacterClass[] allCharacterClasses;
    public static CharacterClass[] AllCharacterClasses
    {
        get
        {
            if (allCharacterClasses == null)
            {
                allCharacterClasses = Resources.LoadAll<CharacterClass>("LevelUp/Classes/");
            }

            return allCharacterClasses;
        }
    }

    private static WeaponClass[] allWeaponClasses;
    public static WeaponClass[] AllWeaponClasses
    {
        get
        {
            if (allWeaponClasses == null)
            {
                allWeaponClasses = Resources.LoadAll<WeaponClass>("LevelUp/WeaponClasses/");
            }

            return allWeaponClasses;
        }
    }

    private static PlayerStat[] allStats;
    public static PlayerStat[] AllStats
    {
        get
        {
            if (allStats == null)
            {
                allStats = Resources.LoadAll<PlayerStat>("LevelUp/Stats/");
            }

            return allStats;
        }
    }

    private static CoverIndicatorAsset[] allCoverIndicators;
    public static CoverIndicatorAsset[] AllCoverIndicators
    {
        get
        {
            if (allCoverIndicators == null)
            {
                allCoverIndicators = Resources.LoadAll<CoverIndicatorAsset>("UI/Cover/");
            }

            return allCoverIndicators;
        }
    }

    private static AmmoHelpAsset[] allAmmoHelp;
    public static AmmoHelpAsset[] AllAmmoHelp
    {
        get
        {
            if (allAmmoHelp == null)
            {
                allAmmoHelp = Resources.LoadAll<AmmoHelpAsset>("LevelUp/Ammo/");
            }

            return allAmmoHelp;
        }
    }

    /// <summary>
    /// Returns a deferred LINQ query over AllEquipment, so the filters, including the weapon-class
    /// check, run each time the result is enumerated, not when this method is called. Tier 0 items
    /// never match. With tierOnly true only items of exactly this tier match; with false, tier 3
    /// yields tiers 1, 2 and 3. Drop-only items are dropped. EquipmentType.None accepts every type
    /// and skips the unlock check, so weapons of locked classes still appear then.
    /// </summary>
    public static IEnumerable<EquipmentAsset> GetEquipment(int tier, IEnumerable<EquipmentAsset> current, EquipmentType type = EquipmentType.None, bool tierOnly = true)
    {
        // Except removes items found in current and also collapses duplicates; it throws if
        // current is null.
        return AllEquipment
            .Where(e => e.Tier > 0 && (tierOnly ? e.Tier == tier : e.Tier <= tier))
            .Where(e => !e.DropOnly)
            .Where(e => type == EquipmentType.None || e.Type == type)
            .Where(e => type == EquipmentType.Weapon ? IsWeaponClassUnlocked(e.Class) : true)
            .Except(current);
    }

    /// <summary>
    /// Without a GameState instance, a weapon class counts as unlocked when any character class
    /// that is not ClassType.None and not Locked lists it in Weapons. This fallback reads
    /// AllCharacterClasses, loading it if it is not yet cached.
    /// </summary>
    public static bool IsWeaponClassUnlocked(Weapon.ClassType klass)
    {
        if (GameState.instance == null)
        {   //without game state show all weapons
            return AllCharacterClasses
                .Where(x => x.Class != Character.ClassType.None && !x.Locked)
                .SelectMany(c => c.Weapons)
                .Contains(klass);
        }

        // With a game state, the answer depends only on that state's available weapon classes; the
        // class assets are not consulted.
        return GameState.instance.GetAvailableWeaponClasses().Contains(klass);
    }

    private static TextAsset[] allTutorials;
    public static TextAsset[] AllTutorials
    {
        get
        {
            if (allTutorials == null)
            {
                allTutorials = Resources.LoadAll<TextAsset>("Tutorials/");
            }

            return allTutorials;
        }
    }

    private static TextAsset[] allBarks;
    public static TextAsset[] AllBarks
    {
        get
        {
            if (allBarks == null)
            {
                allBarks = Resources.LoadAll<TextAsset>("Characters/Barks/");
            }

            return allBarks;
        }
    }

    private static TextAsset[] allRandomNames;
    public static TextAsset[] AllRandomNames
    {
        get
        {
            if (allRandomNames == null)
            {
                allRandomNames = Resources.LoadAll<TextAsset>("Names/");
            }

            return allRandomNames;
        }
    }

    private static SpecialAsset[] allSpecials;
    public static SpecialAsset[] AllSpecials
    {
        get
        {
            if (allSpecials == null)
            {
                allSpecials = Resources.LoadAll<SpecialAsset>("LevelUp/Special/");
            }

            return allSpecials;
        }
    }

    private static JoystickAsset[] allJoysticks;
    public static JoystickAsset[] AllJoysticks
    {
        get
        {
            if (allJoysticks == null)
            {
                allJoysticks = Resources.LoadAll<JoystickAsset>("UI/Controller/Joysticks/");
            }

            return allJoysticks;
        }
    }

    private static JoystickGlyphAsset[] allJoystickGlyphs;
    public static JoystickGlyphAsset[] AllJoystickGlyphs
    {
        get
        {
            if (allJoystickGlyphs == null)
            {
                allJoystickGlyphs = Resources.LoadAll<JoystickGlyphAsset>("UI/Controller/Elements/");
            }

            return allJoystickGlyphs;
        }
    }

    private static AchievementAsset[] allAchievements;
    public static AchievementAsset[] AllAchievements
    {
        get
        {
            if (allAchievements == null)
            {
                allAchievements = Resources.LoadAll<AchievementAsset>("UI/Achievements");
            }

            return allAchievements;
        }
    }

    /// <summary>
    /// Single asset loaded with Resources.Load, which returns null when nothing is found at the
    /// path, so a missing asset leaves the field null and every read tries the load again. The null
    /// check uses UnityEngine.Object equality, so a destroyed asset also counts as null and is
    /// reloaded. Reset clears neither this field nor the other single-asset fields below.
    /// </summary>
    private static GameVersion version;
    public static GameVersion Version
    {
        get
        {
            if (version == null)
            {
                version = Resources.Load<GameVersion>("Version");
            }

            return version;
        }
    }

    private static SoundGameEffects gameSoundEffects;
    public static SoundGameEffects GameSoundEffects
    {
        get
        {
            if (gameSoundEffects == null)
            {
                gameSoundEffects = Resources.Load<SoundGameEffects>("UI/Effects/GameEffects");
            }

            return gameSoundEffects;
        }
    }

    private static SoundEffects uiSoundEffects;
    public static SoundEffects UiSoundEffects
    {
        get
        {
            if (uiSoundEffects == null)
            {
                uiSoundEffects = Resources.Load<SoundEffects>("UI/Effects/UIEffects");
            }

            return uiSoundEffects;
        }
    }

    private static PrefabEffects prefabEffects;
    public static PrefabEffects PrefabEffects
    {
        get
        {
            if(prefabEffects == null)
            {
                prefabEffects = Resources.Load<PrefabEffects>("UI/Effects/PrefabEffects");
            }

            return prefabEffects;
        }
    }

    /// <summary>
    /// Loaded as one TextAsset; callers read its contents themselves.
    /// </summary>
    private static TextAsset credits;
    public static TextAsset Credits
    {
        get
        {
            if(credits == null)
            {
                credits = Resources.Load<TextAsset>("UI/data/credits");
            }

            return credits;
        }
    }

    private static TextAsset introLines;
    public static TextAsset IntroLines
    {
        get
        {
            if (introLines == null)
            {
                introLines = Resources.Load<TextAsset>("Dialog/IntroLines");
            }

            return introLines;
        }
    }

    /// <summary>
    /// Unlike the single-asset fields above it, this cache is cleared by Reset and is loaded again
    /// on the next read.
    /// </summary>
    private static CharacterNavigationAsset[] allCharacterNavigation;
    public static CharacterNavigationAsset[] AllCharacterNavigation
    {
        get
        {
            if (allCharacterNavigation == null)
            {
                allCharacterNavigation = Resources.LoadAll<CharacterNavigationAsset>("UI/Navigation");
            }

            return allCharacterNavigation;
        }
    }
}

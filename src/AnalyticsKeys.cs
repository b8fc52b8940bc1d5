/// <summary>
/// Fixed strings used to name analytics events, grouped by prefix. Category names an area of the
/// game, Action names an event, and Label names a value reported with it. Keeping the strings as
/// constants means every call site sends identical text for the same event. Some values repeat
/// across groups: "Encounter After" is both a category and an action, and "Encounter Outcome" is
/// both an action and a label.
/// </summary>
public static class AnalyticsKeys
{
    public const string CategoryGame = "Game";
    public const string CategoryMetaGame = "Meta Game";
    public const string CategoryArena = "Arena";
    public const string CategoryRewards = "Rewards";
    public const string CategoryRoomset = "RoomSet";
    public const string CategoryEncounter = "Encounters";
    public const string CategoryAfter = "Encounter After";
    public const string CategoryOptions = "Encounter Options";
    public const string ActionNew = "New Game";
    public const string ActionContinue = "Continue Game";
    public const string ActionGameOver = "Game Over";
    public const string ActionLevelUp = "Level Up";
    public const string ActionMissionComplete = "Mission Completed";
    public const string ActionRewardFound = "Reward Found";
    public const string ActionCreateCharacter = "Create Character";
    public const string ActionEncounterOutcome = "Encounter Outcome";
    public const string ActionEncounterAfter = "Encounter After";
    public const string ActionTactical = "Tactical Summary";
    public const string LabelOutcome = "Encounter Outcome";
    public const string LabelState = "Mission Status";
    public const string LabelWin = "Win";
    public const string LabelLevel = "Level";
    public const string LabelLost = "Lost";
    public const string LabelAborted = "Aborted";
    public const string LabelDead = "Dead";
    public const string LabelKills = "Kills";
    public const string LabelHits = "Hits";
    public const string LabelDamage = "Damage";
    public const string LabelTurns = "Turns";
    public const string LabelMissions = "Missions";
}

/*
 * Holds a fixed set of kebab-case string keys, such as "fire-button", and converts by reflection
 * between a constant's field name and its value. GetValue maps a name to its value and
 * GetFieldName maps a value back to its name, so GetFieldName(GetValue("FireButton")) yields
 * "FireButton". Both return an empty string when nothing matches.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using DG.Tweening;

namespace DOETutorial
{
    public static class HighlightObjects
    {
        /// <summary>
        /// Every value below is distinct, which is what lets GetFieldName map a value back to a
        /// single name.
        /// </summary>
        public const string MiniMapOpen = "mini-map-open";
        public const string MiniMapClose = "mini-map-close";
        public const string HelpButton = "help-button";
        public const string HelpClose = "help-close";
        public const string FireButton = "fire-button";
    
        public const string ShotOneMove = "shot-one-move";

        public const string ShotTwoMove = "shot-two-move";

        public const string ShotThreeMove = "shot-three-move";

        public const string FlankOneMove = "flank-one-move";

        public const string LootOneMove = "loot-one-move";
        public const string LootOneOpen = "loot-one-open";
        public const string LootOneCollect = "loot-one-collect";

        public const string LootTwoMove = "loot-two-move";
        public const string LootTwoOpen = "loot-two-open";
        public const string LootTwoCollect = "loot-two-collect";

        public const string DoorOneOpen = "door-one-open";

        public const string MoveOneMove = "move-one-move";

        public const string DeferTurnChoose = "defer-turn-choose";
        public const string DeferTurnConfirm = "defer-turn-confirm";

        public const string OverwatchChoose = "overwatch-choose";
        public const string OverwatchConfirm = "overwatch-confirm";

        public const string MoveTwoMove = "move-two-move";

        public const string MoveThreeMove = "move-three-move";

        public const string MoveFourMove = "move-four-move";

        public const string MoveFiveMove = "move-five-move";

        public const string MoveSixMove = "move-six-move";

        /// <summary>
        /// Looks up a public field whose name matches exactly, case included, and reads it without
        /// an instance; const fields are static, so passing null works.
        /// </summary>
        public static string GetValue(string name)
        {
            FieldInfo field = typeof(HighlightObjects).GetField(name);
            if (field != null)
            {
                object value = field.GetValue(null);
                if (value is string valueAsString && valueAsString != null)
                {
                    return valueAsString;
                }
            }

            return "";
        }

        public static string GetFieldName(string value)
        {
            // Reads every public field's value and keeps the first one equal to the argument, so
            // "loot-two-open" yields "LootTwoOpen". A value not in the list finds no field.
            FieldInfo field = typeof(HighlightObjects).GetFields().Where(f => (string)f.GetValue(null) == value).FirstOrDefault();
            if (field != null)
            {
                return field.Name;
            }
            return "";
        }
    }
}

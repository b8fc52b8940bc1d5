/*
 * Lists the tutorial's interaction steps as an enum nested in Tutorial. Many members share names
 * with HighlightObjects constants, while the Path, Fire and AlertLevel members have no matching
 * constant.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DOETutorial
{
    public class Tutorial
    {
        public enum Interaction
        {
            None = 0,
            MiniMapOpen = 1,
            MiniMapClose = 2,
            HelpButton = 3,
            FireButton = 4,
            /// <summary>
            /// Members from here take implicit values counting up from 4, so ShotOnePath is 5 and
            /// MoveSixMove is 41; inserting a member here shifts the number of every later one.
            /// </summary>
            ShotOnePath,
            ShotOneMove,
            ShotOneFire,
            ShotTwoPath,
            ShotTwoMove,
            ShotTwoFire,
            LootOnePath,
            LootOneMove,
            LootOneOpen,
            LootOneCollect,
            LootTwoPath,
            LootTwoMove,
            LootTwoOpen,
            LootTwoCollect,
            FlankOnePath,
            FlankOneMove,
            ShotThreePath,
            ShotThreeMove,
            MoveOnePath,
            MoveOneMove,
            DeferTurnChoose,
            DeferTurnConfirm,
            MoveTwoPath,
            MoveTwoMove,
            HelpClose,
            MoveThreePath,
            MoveThreeMove,
            AlertLevel,
            MoveFourPath,
            MoveFourMove,
            DoorOneOpen,
            MoveFivePath,
            MoveFiveMove,
            OverwatchChoose,
            OverwatchConfirm,
            MoveSixPath,
            MoveSixMove
        }
    }
}

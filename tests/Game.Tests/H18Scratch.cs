using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;
using Xunit;

public class H18Scratch : SaveScene
{
	[Fact]
	public void WalledEnemy()
	{
		Fight.Arena(() => TestBoard.Wall(new Vector2(3.5f, 2.5f), new Vector2(1f, 5f)));
		var pirate = Fight.Spawn("pirate", true, new Vector3(6.5f, 4.5f), Fight.Gun(range: 2));
		var diver = Fight.Spawn("diver", false, new Vector3(0.5f, 0.5f), Fight.Gun());
		var moves = new List<Move>();
		Events.instance.AddListener<MoveReadyEvent>(e => moves.Add(e.Move));
		Assert.Same(diver, Fight.Start(pirate, diver));
		Events.instance.Raise(new ChooseEndTurnEvent { Character = diver });
		Assert.True(EngineLoop.StepUntil(() => BattleManager.CurrentAttacker == pirate, 600));
		bool back = EngineLoop.StepUntil(() => BattleManager.CurrentAttacker == diver && Fight.Ready(diver), 3000);
		System.Console.WriteLine("H18 walled: back=" + back + " moves=" + string.Join(",", moves.Select(m => m.Type)) + " hc=" + AI.AIUtil.GetCachedEnemyHitChance(pirate, pirate.Position).Count);
	}
}

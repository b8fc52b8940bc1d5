/*
 * Accumulates a convention run's score as a list of line items, and Score sums them. Each
 * AddScoreItem overload turns one kind of game result into items. Rewards and deaths add new
 * items, hits and kills add to single running items, and a mission result records difficulty and
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class ConventionScore:ISerializable {
	public enum Type {
		None,
		Hits,
		Kills,
		Credits,
		Fuel,
		Item,
		Death,
		Mission
	}

	[Serializable]
	public class LineItem {
		public Type Type;
		public string Description;
		public int Score;
	}

	public Mission.Difficulty Difficulty;
	public string Email;
	public List<LineItem> ScoringLineItems;
	public bool Succeeded;

	public ConventionScore() {
		this.ScoringLineItems=new List<LineItem>();
	}

    public int Score {
        get {
            return ScoringLineItems.Sum(l=>l.Score);
        }
    }

	public void AddScoreItem(int pts) {
		this.ScoringLineItems.Add(new LineItem(){
			Type=Type.None,
			Description="Whatever",
			Score=pts
		});		
	}


	/// <summary>
	/// Fuel and equipment score the absolute value of the cost StatCalculator works out for them.
	/// Any other reward type adds nothing.
	/// </summary>
	public void AddScoreItem(MissionReward reward) {
        if (reward.Type == MissionReward.RewardType.Credits) {
	        this.ScoringLineItems.Add(new LineItem(){
				Type=Type.Credits,
				Description="Credits Found",
				Score=reward.Credits
	        });
        } else if (reward.Type == MissionReward.RewardType.Fuel) {
	        this.ScoringLineItems.Add(new LineItem(){
				Type=Type.Fuel,
				Description="Fuel Found",
				Score=Mathf.Abs(StatCalculator.GetFuelUnitCost(false)*(reward.Fuel))
	        });
        } else if (reward.Type == MissionReward.RewardType.Equipment) {
	        this.ScoringLineItems.Add(new LineItem(){
				Type=Type.Item,
				Description=reward.NameDisplay,
				Score=Mathf.Abs(StatCalculator.GetCost(reward.Equipment as IPurchaseable))
	        });        	
        }
	}

	/// <summary>
	/// A dead character costs 25 per level, so a level-4 death adds -100. Hits add 5 each to one
	/// shared Hits item (3 hits add 15), and kills add their XpEarned to one Kills item. Both items
	/// are created on first use.
	/// </summary>
	public void AddScoreItem(Mission.Experience experience) {
		if (experience.Character.Dead) {
			this.ScoringLineItems.Add(new LineItem(){
				Type=Type.Mission,
				Description=string.Format("{0} Died",experience.Character.Name),
				Score=(-1*experience.Character.Level*25)
			});
		}
		var hitScoreItem = getLineItem(Type.Hits);
		if (hitScoreItem == null) {
			hitScoreItem = new LineItem(){
				Type=Type.Hits,
				Description="Hits",
			};
			this.ScoringLineItems.Add(hitScoreItem);
		}
		hitScoreItem.Score+=experience.Hits*5;

		var killScoreItem = getLineItem(Type.Kills);
		if (killScoreItem == null) {
			killScoreItem = new LineItem(){
				Type=Type.Kills,
				Description="Kills",
			};
			this.ScoringLineItems.Add(killScoreItem);
		}
		killScoreItem.Score+=experience.Kills.Sum(c=>c.XpEarned);
	}

	private LineItem getLineItem(ConventionScore.Type type) {
        return this.ScoringLineItems.Where((l)=>l.Type==type).FirstOrDefault();
	}

	/// <summary>
	/// The score scales with the difficulty's integer value: at 2, a success adds 150 and a failure
	/// -100. Difficulty and Succeeded are overwritten by each call.
	/// </summary>
	public void AddScoreItem(Mission mission) {
		
		this.Difficulty = mission.DifficultyLevel;
		this.Succeeded = !mission.Failed;
		if (mission.Failed) {
			this.ScoringLineItems.Add(new LineItem(){
				Type=Type.Mission,
				Description="Mission Failed",
				Score=(-1*((int)mission.DifficultyLevel)*50)
			});			
		} else {
		   	this.ScoringLineItems.Add(new LineItem(){
				Type=Type.Mission,
				Description="Mission Succeeded",
				Score=((int)mission.DifficultyLevel*75)
			});	
		}
	}

  public void OnSerializing()
  {
  }

  public void OnDeserialized()
  {
  }
}

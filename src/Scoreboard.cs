/*
 * Keeps each player's best score and reports rankings. The ranking sorts a fresh copy of the
 * entries by score, highest first.
 */
using System.Collections.Generic;
using System.Linq;
using FullSerializer;

[fsObject(Processor = typeof(SerializableProcessor))]
public class Scoreboard : ISerializable
{
    [UnityEngine.SerializeField]
    Dictionary<string, int> entries;

    public Dictionary<string,int> Entries
    {
        get
        {
            return entries.OrderByDescending(o => o.Value)
                .ToDictionary(d => d.Key, d => d.Value);
        }
    }

    public Scoreboard()
    {
        entries = new Dictionary<string, int>();
    }

    /// <summary>
    /// Returns a 1-based rank in descending score order, or 0 for an unknown player. Players with
    /// equal scores keep their relative order from the underlying dictionary.
    /// </summary>
    public int GetPlace(string player)
    {
        var place = 1;
        foreach (var o in Entries)
        {
            if (o.Key == player)
            {
                return place;
            }
            place += 1;
        }
        return 0;
    }
    
    /// <summary>
    /// Keeps only a player's highest score: with a stored 50, adding 40 changes nothing and adding
    /// 70 replaces it.
    /// </summary>
    public void AddScore(string player, int score)
    {

        if (entries.ContainsKey(player))
        {
            if (score > entries[player])
            {
                entries[player] = score;
            }
        }
        else
        {
            entries.Add(player, score);
        }        
    }

    #region Serialization
    public void OnSerializing()
    {
    }

    public void OnDeserialized()
    {
    }
    #endregion
}

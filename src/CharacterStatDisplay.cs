/*
 * Writes one configured stat of a character into the StatDisplay on statObject; it does nothing
 * when statObject is unset or the stat is None.
 */
using UnityEngine;

public class CharacterStatDisplay : MonoBehaviour, ICharacter
{
    [SerializeField] private PlayerStat.Type stat;
    [SerializeField] private GameObject statObject;

    public void SetCharacter(Character details)
    {
        if (statObject && stat != PlayerStat.Type.None)
        {
            StatDisplay display = statObject.GetComponent<StatDisplay>();
            display.Stat = this.stat;
            display.CurrentValue = details.GetTotalStatDisplayValue(this.stat);
        }
    }
}

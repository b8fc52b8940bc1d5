/*
 * Forwards SetCharacter to every configured display by SendMessage; each display needs a
 * SetCharacter receiver.
 */
using UnityEngine;

public class CharacterEcho : MonoBehaviour
{
    [SerializeField]
    private GameObject[] displays;

    public void SetCharacter(Character character)
    {
        foreach(GameObject display in displays)
        {
            display.SendMessage("SetCharacter", character);
        }
    }
}

/*
 * Draws a character's planned movement path as a line, with an end marker and an optional origin
 * marker, all colored by how many moves the turn would use in total. SetCharacter must be called
 * before SetPath, because the cost reads the character's moves.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class MovementPath : MonoBehaviour
{


    [SerializeField]
    private LineRenderer lr;

    [SerializeField]
    private GameObject pointPrefab;

    [SerializeField]
    private GameObject point;

    [SerializeField]
    private GameObject origin;

    private Character character;

    void Awake()
    {
        if (!lr)
        {
            lr = GetComponentInChildren<LineRenderer>();
        }
    }

    public void SetPath(List<Vector3> path)
    {
        // An empty path changes nothing and leaves the previous line in place.
        if (path.Count > 0)
        {
            transform.position = path[0];
            lr.positionCount = path.Count;
            for (int i = 0; i < path.Count; i++)
            {
                lr.SetPosition(i, path[i]);
            }
            // set line to current range color
            int pathCost = Move.StepsToMoves(character, path.Count - 1);
            int currentPathCost = character.Moves - character.MovesLeft;
            int totalCost = pathCost + currentPathCost;
            lr.startColor = getLineColor(totalCost);
            lr.endColor = getLineColor(totalCost);
            if (point == null)
            {
                // The end marker is created once and reused for later paths.
                point = UIUtils.InstantiatePrefab(pointPrefab, transform);
            }
            point.transform.position = path[path.Count - 1];
            point.SendMessage("SetClicked", true, SendMessageOptions.DontRequireReceiver);
            point.SendMessage("SetCharacter", character, SendMessageOptions.DontRequireReceiver);
            // Unlike the two calls above, SetColor requires a receiver on each marker.
            point.SendMessage("SetColor", totalCost);
            if (origin)
            {
                origin.transform.position = path[0];
                origin.SendMessage("SetColor", totalCost);
            }
            SoundManager.PlayClip(SoundGameEffects.Type.MovementLine);
        }
    }

    public void SetCharacter(Character character)
    {
        this.character = character;
    }

    private Color getLineColor(int movesLeft)
    {
        // The total cost indexes the overlay move colors. It is clamped so negative costs use the
        // first color and costs past the table use the last, and alpha is forced to 1.
        return Utils.GetColorTransparent(GameColors.OverlayMoves[Mathf.Clamp(movesLeft, 0, GameColors.OverlayMoves.Length - 1)], 1f);
    }

}

/*
 * Shows one stat as an icon plus text. Setting Stat uses the icon of the first matching PlayerStat
 * asset and keeps the old icon if none matches. Value sets the text. SetEntity tints the
 * background for ally or enemy, so Awake must have cached the Image first.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SelectionStat : MonoBehaviour
{
    [SerializeField] Image statIcon;
    [SerializeField] Text statValue;
    Image background;
    IEntity entity;
    RectTransform rt;

    public PlayerStat.Type Stat {
        set {
            PlayerStat o = AssetFinder.AllStats.Where(s => s.StatType == value).FirstOrDefault();
            if(o != null) {
                statIcon.sprite = o.Icon;
            }
        }
    }

    public string Value {
        set {
            statValue.text = value;
        }
    }

    void Awake() {
        background = GetComponent<Image>();
        rt = GetComponent<RectTransform>();
    }

    public void SetEntity(IEntity newEntity) {
        entity = newEntity;
        background.color = getColor();
    }

    Color getColor() {
        // Only the exact tag "Player" counts as an ally, and every other tag gets the enemy color.
        if(entity.Object.tag != "Player") {
            return GameColors.enemyBGColor;
        } else {
            return GameColors.allyBGColor;
        }
    }

    /// <summary>
    /// x is multiplied by -coverDirection.x, so x 30 with direction x 1 becomes -30. Each call
    /// works from the current position, so calling twice with the same direction restores it.
    /// </summary>
    public void SetPositionRelativeToCover(Vector3 coverDirection) {
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x * -1f * coverDirection.x, rt.anchoredPosition.y);
    }
    
}

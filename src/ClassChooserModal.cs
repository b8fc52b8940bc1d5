/*
 * Modal panel that previews a character class and lets the player confirm or cancel adding it.
 * SetClass stores the class and fills two grids through SendMessage "SetDisplayItems": the skill
 * grid gets that class's skills sorted by level, and the weapon grid gets its allowed weapon
 * classes sorted by name. The confirm button's state is recomputed when the class changes, when
 * the modal is enabled and on each ChangeStatPointEvent. Confirm raises AddClassEvent with the
 * stored class; cancel clears it, hides the modal and raises an AddClassEvent carrying no class.
 */
using System.Linq;
using GameEvents;
using UnityEngine;

public class ClassChooserModal : MonoBehaviour
{
    [SerializeField] private ButtonUI confirmButton;
    [SerializeField] private ButtonUI cancelButton;
    [SerializeField] private GameObject skillGrid;
    [SerializeField] private GameObject weaponGrid;

    private Character character;
    private CharacterClass klass;

    /// <summary>
    /// Starts at 0 and is only updated from ChangeStatPointEvent, so confirm stays disabled until
    /// such an event reports a positive count.
    /// </summary>
    private int pointsLeft;

    // Use this for initialization
    void Awake()
    {
        // Buttons and grids are optional; both grids start hidden and only appear once SetClass
        // receives a non-null class.
        if (confirmButton)
        {
            confirmButton.OnClick += onClickConfirm;
        }
        if (cancelButton)
        {
            cancelButton.OnClick += onClickCancel;
        }
        if (skillGrid)
        {
            skillGrid.SetActive(false);
        }
        if (weaponGrid)
        {
            weaponGrid.SetActive(false);
        }
    }

    private void OnEnable()
    {
        toggleConfirmButton();
        // Subscribed only while enabled, so point changes raised while the modal is hidden are
        // missed and pointsLeft keeps its last seen value.
        Events.instance.AddListener<ChangeStatPointEvent>(onChangePoints);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<ChangeStatPointEvent>(onChangePoints);
    }

    private void onClickConfirm()
    {
        Events.instance.Raise(new AddClassEvent {Class = klass});
    }

    private void onClickCancel()
    {
        // The AddClassEvent raised below carries no class; ClassUpgradeGrid.onAddClass ignores
        // such events, so cancelling adds nothing there.
        klass = null;
        gameObject.SetActive(false);
        Events.instance.Raise(new ShowDisplayItemEvent());
        Events.instance.Raise(new AddClassEvent());
    }

    private void onChangePoints(ChangeStatPointEvent e)
    {
        pointsLeft = e.PointsLeft;
        toggleConfirmButton();
    }

    public void SetCharacter(Character details)
    {
        // Does not recompute the confirm button; the character is only taken into account at the
        // next class, enable or point change.
        character = details;
    }

    public void SetClass(CharacterClass klass)
    {
        this.klass = klass;
        toggleConfirmButton();

        // With a null class the grids keep whatever they last showed; only the confirm button is
        // updated.
        if (klass != null)
        {
            if (skillGrid)
            {
                skillGrid.SetActive(true);
                skillGrid.SendMessage("SetDisplayItems",
                    AssetFinder.AllSkills
                        .Where(s => s.Class == klass.Class)
                        .OrderBy(o => o.Level)
                        .Cast<IDisplay>().ToList()
                );
            }
            if (weaponGrid)
            {
                weaponGrid.SetActive(true);
                weaponGrid.SendMessage("SetDisplayItems",
                    AssetFinder.AllWeaponClasses
                        .Where(eq => klass.Weapons.Contains(eq.Class))
                        .OrderBy(o => o.Name)
                        .Cast<IDisplay>().ToList()
                );
            }
        }
    }

    private void toggleConfirmButton()
    {
        // All four must hold: for example a chosen class and a character at level-up with
        // pointsLeft 0 still leaves confirm disabled.
        confirmButton.Interactable =
            klass != null
            && character != null
            && character.IsLevelUp
            && pointsLeft > 0;
    }
}

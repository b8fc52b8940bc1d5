/*
 * Edits a character's name in a text field and raises PreviewNameEvent when editing ends; the
 * button inherited from CharacterEditButton sends a random name down the same path. Edits are
 * forwarded only after SetCharacter, and disabling clears both the character and the field.
 */
using TMPro;
using UnityEngine;

public class CharacterNameEdit : CharacterEditButton
{
    [SerializeField]
    private TMP_InputField nameField;


    protected override void Awake()
    {
        base.Awake();

        nameField.onEndEdit.AddListener( onEndEdit );
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // With the character cleared, onEndEdit ignores input until SetCharacter is called again.
        character = null;
        nameField.text = "";
    }

    private void onEndEdit( string name )
    {
        if ( character != null )
        {
            // A random name arrives here without being typed, so the field is updated to show it.
            nameField.text = name;
            GameEvents.Events.instance.Raise( new GameEvents.PreviewNameEvent()
            {
                Character = character,
                Name = name
            } );
        }
    }

    protected override void onShowHelp()
    {
        GameEvents.Events.instance.Raise( new GameEvents.ShowHelpEvent()
        {
            Title = I2.Loc.ScriptLocalization.code_edit_name,
            Text = I2.Loc.ScriptLocalization.code_edit_name_desc,
            GO = buttonObject
        } );
    }

    public void SetCharacter( Character details )
    {
        character = details;
        nameField.text = character.Name;
    }

    protected override void onClick()
    {
        setRandomName();
    }

    private void setRandomName()
    {
        // The random name takes the same route as typed input, so both raise the same preview
        // event.
        onEndEdit( RandomGenerator.GetCharacterName() );
    }
}

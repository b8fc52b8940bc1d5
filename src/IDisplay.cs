using UnityEngine;

// Something the UI can show: name, description, help text, icons and its colour.
public interface IDisplay
{
	string NameDisplay { get; }
	string DescriptionDisplay { get; }
	string HelpDisplay { get; }
	Sprite IconDisplay { get; }
	Sprite IconLargeDisplay { get; }
	Color ColorDisplay { get; }
}

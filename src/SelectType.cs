// How an object in the arena is selected, which sets the look of its selection circle.
public enum SelectType
{
	Hover,
	Selected,
	Target
}

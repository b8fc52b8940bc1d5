// The context UI (buttons, info) shown over a selectable object in the arena.
public interface IContextUI
{
	void Show();
	void Hide();
}

// A UI element that is triggered by a Rewired action as well as by a click.
public interface IHotKey
{
}

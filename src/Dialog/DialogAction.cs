/*
 * Names twelve action kinds; None is value zero, so an unset field holds it.
 */
namespace Dialog
{
	public enum DialogAction
	{
		None,
		Highlight,
		Alarm,
		Startup,
		Tutorial,
		Launch,
		Selectitem,
		Help,
		Close,
		Join,
		Reject,
		Merchant
	}
}

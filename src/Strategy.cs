public enum Strategy
{
	Default,
	None,
	Safe,
	Medium,
	Aggressive
}

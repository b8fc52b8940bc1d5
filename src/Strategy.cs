public enum Strategy
{
	// an asset's strategy left unset: the AI's own default (AIUtil.SafeGetStrategy, AITuning)
	None,
	Default = None,
	Safe,
	Medium,
	Aggressive
}

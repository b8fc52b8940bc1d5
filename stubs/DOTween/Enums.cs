// Stand-in for DOTween's enums (DG.Tweening): Ease, LoopType, PathType, PathMode, LogBehaviour.
namespace DG.Tweening
{
	/// <summary>Easing curves the game names, plus OutQuad, DOTween's default for tweeners.</summary>
	public enum Ease
	{
		Linear = 1,
		InSine = 2,
		OutQuad = 6
	}

	public enum LoopType
	{
		Restart,
		Yoyo,
		Incremental
	}

	public enum PathType
	{
		/// <summary>
		/// Only Linear here; DOTween also has curved types such as CatmullRom.
		/// </summary>
		Linear
	}

	public enum PathMode
	{
		Full3D
	}

	public enum LogBehaviour
	{
		Default,
		Verbose,
		ErrorsOnly
	}
}

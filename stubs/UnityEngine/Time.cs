// Stand-in for Unity's Time (UnityEngine): fixed 1/60 s frames driven by EngineLoop.
namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static int frameCount { get; private set; }
		static float levelLoadTime;

		internal static void BeginFrame(float frame)
		{
			frameCount++;
			unscaledDeltaTime = frame;
			unscaledTime += frame;
			// scale is set only to 1 here, so deltaTime always equals unscaledDeltaTime; Unity
			// lets Time.timeScale change it.
			deltaTime = frame * scale;
			time += deltaTime;
		}

		internal static void MarkLevelLoad() { levelLoadTime = time; }

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = levelLoadTime = 0f;
			frameCount = 0;
			scale = 1f;
		}
	}
}

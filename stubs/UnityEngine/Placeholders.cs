// Stand-in for the Unity namespaces the game imports without using a type from them: UnityEngine.Playables, UnityEngine.SocialPlatforms, UnityEngine.Assertions.
namespace UnityEngine.Playables
{
	public enum PlayState
	{
		Paused,
		Playing
	}
}

namespace UnityEngine.SocialPlatforms
{
	/// <summary>
	/// Unity's ILocalUser has more members.
	/// </summary>
	public interface ILocalUser
	{
		bool authenticated { get; }
	}
}

namespace UnityEngine.Assertions
{
	public class AssertionException : System.Exception
	{
		public AssertionException(string message, string userMessage) : base(message + (string.IsNullOrEmpty(userMessage) ? "" : ": " + userMessage))
		{
		}
	}
}

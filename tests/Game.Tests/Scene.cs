using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What a test scene needs: a clean engine, and the serialized references a Unity scene would have wired.
public abstract class Scene : System.IDisposable
{
	protected Scene()
	{
		EngineLoop.Reset();
		DG.Tweening.DOTween.KillAll();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		DG.Tweening.DOTween.KillAll();
	}

	/// <summary>Sets a serialized field, as the scene file would.</summary>
	protected static void Wire(object target, string field, object value)
	{
		var type = target.GetType();
		FieldInfo info = null;
		for (; info == null && type != null; type = type.BaseType)
			info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		info.SetValue(target, value);
	}

	protected static T Make<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();
}

using System.Collections.Generic;
using System.Reflection;
using GameEvents;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What a test scene needs: a clean engine, and the serialized references a Unity scene would have wired.
public abstract class Scene : System.IDisposable
{
	protected Scene()
	{
		// Tests run one at a time (the assembly attribute) and share the engine's statics, so each
		// one starts from a reset loop with no tweens left running.
		EngineLoop.Reset();
		DG.Tweening.DOTween.KillAll();
		// a test that ends on a loading screen (Base, Convention) leaves the game's input restricted, a static: each test starts without
		typeof(InputConsolidated).GetField("isInputRestricted", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
	}

	// this test's own listeners, taken off the game's (static) event hub when it ends
	readonly List<System.Action> unlisten = new List<System.Action>();

	/// <summary>
	/// Events.instance outlives the test, so every listener added here is queued for removal in
	/// Dispose.
	/// </summary>
	protected void listen<T>(Events.EventDelegate<T> listener) where T : GameEvent
	{
		Events.instance.AddListener(listener);
		unlisten.Add(() => Events.instance.RemoveListener(listener));
	}

	/// <summary>The errors and exceptions the game logs from now until the test ends.</summary>
	protected List<string> errorsLogged()
	{
		// Only errors and exceptions are kept; warnings and plain logs are ignored.
		var errors = new List<string>();
		System.Action<string, LogType> log = (message, type) =>
		{
			if (type == LogType.Exception || type == LogType.Error)
				errors.Add(message);
		};
		Debug.LogHook += log;
		unlisten.Add(() => Debug.LogHook -= log);
		return errors;
	}

	public virtual void Dispose()
	{
		// Listeners and log hooks come off first, so the reset below raises nothing into a
		// finished test.
		unlisten.ForEach(remove => remove());
		EngineLoop.Reset();
		DG.Tweening.DOTween.KillAll();
	}

	/// <summary>Sets a serialized field, as the scene file would.</summary>
	internal static void Wire(object target, string field, object value)
	{
		var type = target.GetType();
		FieldInfo info = null;
		// GetField does not return a base class's private fields, so each base type is searched in
		// turn; a name no type declares leaves info null and SetValue throws.
		for (; info == null && type != null; type = type.BaseType)
			info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		info.SetValue(target, value);
	}

	/// <summary>Steps the engine until done, for what answers in its own time (the web server); gives up after 20 s.</summary>
	protected static void waitFor(System.Func<bool> done)
	{
		// 4000 tries of 5 ms is the 20 s limit; it returns without failing, so the caller asserts
		// done itself.
		for (int i = 0; i < 4000 && !done(); i++)
		{
			System.Threading.Thread.Sleep(5);
			EngineLoop.Step();
		}
	}

	/// <summary>A pointer click, as the event system sends it.</summary>
	protected static void click(Component target) =>
		ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

	/// <summary>
	/// The object is named after the type unless a name is given; tests find children by that name.
	/// </summary>
	protected static T Make<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();
}

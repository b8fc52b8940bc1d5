// Stand-in for DOTween's TweenerCore, DOGetter and DOSetter (DG.Tweening.Core): a tweener driven by a plugin.
using DG.Tweening.Plugins.Core;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);

	/// <summary>Tweens a value of type T1 (read and written through getter/setter) towards an end value of type T2, with the plugin's options.</summary>
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		public TPlugOptions plugOptions;

		internal T2 startValue;
		internal T2 endValue;
		internal T2 changeValue;
		internal readonly DOGetter<T1> getter;
		internal readonly DOSetter<T1> setter;
		internal readonly ABSTweenPlugin<T1, T2, TPlugOptions> plugin;

		internal TweenerCore(ABSTweenPlugin<T1, T2, TPlugOptions> plugin, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration)
		{
			this.plugin = plugin;
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
		}

		internal override void Startup() => plugin.Startup(this);

		internal override void Apply(float ratio, int increments) => plugin.Apply(this, ratio, increments);
	}
}

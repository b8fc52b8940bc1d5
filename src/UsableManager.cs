/// <summary>
/// Counts the uses, cooldown and active turns of a usable item or skill.
/// The initializer sets the full values (uses per battle, cooldown length, turns of effect);
/// the getters answer what is left.
/// </summary>
public class UsableManager
{
	private int maxUses;
	private int usesLeft;
	private int cooldown;
	private int cooldownLeft;
	private int turns;
	private int turnsLeft;

	/// <summary>
	/// Uses left; setting it sets the uses a battle allows and refills them. No uses at all means unlimited.
	/// </summary>
	public int Uses
	{
		get
		{
			return usesLeft;
		}
		set
		{
			maxUses = value;
			usesLeft = value;
		}
	}

	/// <summary>
	/// Turns left on cooldown; setting it sets the cooldown length (turns to wait after each use).
	/// </summary>
	public int Cooldown
	{
		get
		{
			return cooldownLeft;
		}
		set
		{
			cooldown = value;
			if (cooldownLeft > cooldown)
			{
				cooldownLeft = cooldown;
			}
		}
	}

	/// <summary>
	/// Turns the effect has left; setting it (or extending it with +=) sets the turns of effect.
	/// </summary>
	public int TurnsLeft
	{
		get
		{
			return turnsLeft;
		}
		set
		{
			turns = value;
			turnsLeft = value;
		}
	}

	public bool CanUse()
	{
		return cooldownLeft <= 0 && (maxUses <= 0 || usesLeft > 0);
	}

	public void Use()
	{
		if (maxUses > 0 && usesLeft > 0)
		{
			usesLeft--;
		}
		cooldownLeft = cooldown;
		turnsLeft = turns;
	}

	/// <summary>
	/// A turn went by: the cooldown and the effect count down.
	/// </summary>
	public void Increment()
	{
		if (cooldownLeft > 0)
		{
			cooldownLeft--;
		}
		if (turnsLeft > 0)
		{
			turnsLeft--;
		}
	}

	/// <summary>
	/// Back to a fresh battle: all uses, no cooldown, full turns.
	/// </summary>
	public void Reset()
	{
		usesLeft = maxUses;
		cooldownLeft = 0;
		turnsLeft = turns;
	}
}

/// <summary>
/// Something with health that takes damage (setting Damage removes that much health).
/// </summary>
public interface IDamageable
{
	int Health { get; }
	int Damage { set; }
}

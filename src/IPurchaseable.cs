/// <summary>
/// Something sold in a store or bought with credits: equipment, rewards, recruits.
/// </summary>
public interface IPurchaseable
{
	int Cost { get; }
	int Quantity { get; }
	bool CanBuy(int credits, int teamSize, int maxTeamSize);
}

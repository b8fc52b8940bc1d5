using System.Collections.Generic;

/// <summary>
/// An entity drawn from body parts (portrait and board sprite layers).
/// </summary>
public interface IPortrait
{
	List<IEquipment> Parts { get; }
}

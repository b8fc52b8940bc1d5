/*
 * Adds one grid item for each MessageDemo.State value and passes each item its state through a
 * SetState message.
 */
using UnityEngine;

public class DemoMessageGrid : ItemGrid
{
	private void Start()
	{
		foreach (MessageDemo.State state in System.Enum.GetValues(typeof(MessageDemo.State)) as MessageDemo.State[])
		{
			this.addToGrid().SendMessage("SetState", state);
		}
	}
}

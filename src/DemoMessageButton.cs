/*
 * A button bound to one MessageDemo state. SetState records the state and writes its enum name
 * into the child Text label, and a click asks the MessageDemo found in Awake to show that state.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

#pragma warning disable CS0649
public class DemoMessageButton : ButtonUI
{
	private MessageDemo demo;
	private MessageDemo.State state;

	protected override void Awake()
	{
		this.demo = FindObjectOfType<MessageDemo>();

		base.Awake();
	}

	public void SetState(MessageDemo.State state)
	{
		this.state = state;
		this.GetComponentInChildren<Text>().text = state.ToString();
	}

	protected override void onClick()
	{
		this.demo.ShowDemoState(this.state);
	}
}

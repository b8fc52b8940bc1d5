/*
 * Wraps one serialized layer index, exposed read-only through LayerIndex.
 */
using UnityEngine;

[System.Serializable]
public struct SingleUnityLayer
{
	[SerializeField]
	private int m_LayerIndex;

	public int LayerIndex
	{
		get { return m_LayerIndex; }
	}
}

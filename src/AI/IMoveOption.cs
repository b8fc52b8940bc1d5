/*
 * A move option exposes a Move and does its computing in an IEnumerator, which its caller advances
 * step by step.
 */
using System.Collections;

namespace AI
{
	public interface IMoveOption
	{
		Move Move { get; }

		IEnumerator ComputeMove();
	}
}

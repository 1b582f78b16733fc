using System;
using UnityEngine;

/// <summary>
/// Seeds UnityEngine.Random for the length of a using block, so every peer given the same seed
/// rolls the same values; the earlier random state comes back on Dispose.
/// </summary>
public class WithRandomSeed : IDisposable
{
	readonly UnityEngine.Random.State saved;

	public WithRandomSeed(int seed)
	{
		saved = UnityEngine.Random.state;
		UnityEngine.Random.InitState(seed);
	}

	public void Dispose()
	{
		UnityEngine.Random.state = saved;
	}
}

using System;
using UnityEngine;

/// <summary>
/// A gauge that refills by one point per refill interval up to Max, as AP and arena orbs do.
/// LastRefillTime is the server timestamp of the last point gained.
/// </summary>
public class RefillPoint
{
	public int Current;
	public int Max;
	public double LastRefillTime;
	Func<int> interval;

	public RefillPoint(int current, int max, double lastRefillTime, Func<int> refillInterval)
	{
		Current = current;
		Max = max;
		LastRefillTime = lastRefillTime;
		interval = refillInterval;
	}

	/// <summary>
	/// Seconds from now until the gauge is full, 0 when it is: with 3 points missing, a 300 s
	/// interval and the last point 100 s ago, 200 + 2 * 300 = 800.
	/// </summary>
	public int FullTime
	{
		get
		{
			if (Current >= Max) return 0;
			double next = LastRefillTime + interval() - Utils.Timestamp();
			return Mathf.Max(0, (int)Math.Ceiling(next) + (Max - Current - 1) * interval());
		}
	}

	public void Set(UIProgressBar bar)
	{
		bar.value = Max > 0 ? Mathf.Clamp01((float)Current / (float)Max) : 0f;
	}
}

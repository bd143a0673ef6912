/*
 * Tests run one at a time because they share the static Host state, which Dispose resets after
 * each one.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Captures the log, and runs frames until a condition holds or ten real seconds pass.</summary>
public abstract class GameTest : IDisposable
{
	readonly StringWriter log = new StringWriter();
	readonly TextWriter console = Console.Out;

	protected GameTest()
	{
		Console.SetOut(TextWriter.Synchronized(log));
	}

	protected string Log => log.ToString();

	/// <summary>
	/// "a-b-a" split on "a" gives three parts, so the count is two.
	/// </summary>
	protected static int Count(string text, string part) => text.Split(part).Length - 1;

	protected static void Until(Func<bool> condition)
	{
		var deadline = DateTime.Now.AddSeconds(10);
		while (!condition() && DateTime.Now < deadline)
		{
			Host.Frame();
			Thread.Sleep(5);
		}
		// Checked once more so that a timeout fails the test.
		Xunit.Assert.True(condition());
	}

	public void Dispose()
	{
		Host.Reset();
		Console.SetOut(console);
	}
}

/*
 * A global table of event names to combined delegates. Every listener for one name is merged into
 * a single multicast Action, and TriggerEvent logs the name and then runs them in the order added.
 */
using System;
using System.Collections.Generic;

public static class EventManager
{
	static readonly Dictionary<string, Action> listeners = new Dictionary<string, Action>();

	public static void StartListening(string eventName, Action listener)
	{
		listeners.TryGetValue(eventName, out var current);
		listeners[eventName] = current + listener;
	}

	public static void StopListening(string eventName, Action listener)
	{
		if (listeners.TryGetValue(eventName, out var current))
			listeners[eventName] = current - listener;
	}

	public static void TriggerEvent(string eventName)
	{
		PhoenixDebug.Log("EVENT", eventName);
		if (listeners.TryGetValue(eventName, out var listener) && listener != null)
			listener();
	}
}

using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the game, then takes one user's action a line: "OBJECT METHOD [ARG]" taps a button
/// wired to METHOD of the named object, "key NAME" presses a key for one frame, "wait SECONDS" runs
/// frames. After each line it prints the screen. End of input quits.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		var newsletter = new NewsletterServer();
		Scenes.Start();
		if (args.Contains("offline"))
			Host.reachability = NetworkReachability.NotReachable;
		var online = Array.IndexOf(args, "online");
		if (online >= 0)
		{
			var port = online + 1 < args.Length ? args[online + 1] : new RelayServer().Port.ToString();
			Console.WriteLine("Relay port: " + port);
			Application.absoluteURL = "phoenix://join?domain=127.0.0.1&port=" + port;
		}
		Host.addresses["us10.api.mailchimp.com"] = "127.0.0.1:" + newsletter.Port;
		Host.LoadScene("MainMenu");
		Host.Frame();
		PrintScreen();
		string line;
		while (!Host.quit && (line = Console.ReadLine()) != null)
		{
			var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			if (words[0] == "key") Host.Frame(Enum.Parse<KeyCode>(words[1], true));
			else if (words[0] == "wait") Host.Frames(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
			else if (GameObject.Find(words[0]) is GameObject target) target.SendMessage(words[1], words.Length > 2 ? words[2] : null);
			else Console.WriteLine("No object named " + words[0]);
			Host.Frame();
			PrintScreen();
		}
		Application.Quit();
		Host.Reset();
	}

	static void PrintScreen()
	{
		Console.WriteLine("---- screen ----");
		foreach (var go in Host.objects.Where(o => o.transform.parent == null).ToList()) Print(go.transform, "");
		Console.WriteLine("----------------");
	}

	static void Print(Transform t, string indent)
	{
		if (!t.gameObject.activeSelf) return;
		var disabled = t.gameObject.GetComponents<Selectable>().Any(s => !s.interactable) ? " (disabled)" : "";
		Console.WriteLine(indent + t.gameObject.name + disabled + string.Concat(t.gameObject.GetComponents<Text>().Select(x => " \"" + x.text + "\"")));
		for (var i = 0; i < t.childCount; i++) Print(t.GetChild(i), indent + "  ");
	}
}

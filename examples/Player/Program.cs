using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// The Unity player's part: loads a scene, runs frames at a fixed step in real time, passes typed
/// taps to objects, and at the end prints what the screen shows.
/// usage: Player SCENE [SECONDS]; without SECONDS it runs until standard input closes.
/// Input lines: "click NAME" sends OnClick to the named active object; "gui TEXT" presses the
/// GUILayout button with that text.
/// </summary>
public static class Program
{
	const float STEP = 1f / 30f;

	public static int Main(string[] args)
	{
		Console.OutputEncoding = Encoding.UTF8;
		if (args.Length < 1)
		{
			Console.WriteLine("usage: Player SCENE [SECONDS]");
			return 2;
		}
		Scenes.Register();
		if (!Engine.HasScene(args[0]))
		{
			Console.WriteLine("unknown scene '" + args[0] + "' (scenes: boot, main, http)");
			return 2;
		}
		float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : float.PositiveInfinity;

		var input = new ConcurrentQueue<string>();
		bool inputClosed = false;
		var reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
				input.Enqueue(line);
			inputClosed = true;
		});
		reader.IsBackground = true;
		reader.Start();

		Engine.LoadScene(args[0]);
		var clock = Stopwatch.StartNew();
		while (Time.time < seconds && !(float.IsInfinity(seconds) && inputClosed && input.IsEmpty))
		{
			while (input.TryDequeue(out string command))
				Run(command.Trim());
			Engine.Step(STEP);
			int wait = (int)(Time.time * 1000 - clock.ElapsedMilliseconds);
			if (wait > 0)
				Thread.Sleep(wait);
		}
		Scenes.PrintScreen();
		return 0;
	}

	static void Run(string command)
	{
		if (command.StartsWith("click "))
		{
			string name = command.Substring(6).Trim();
			GameObject target = GameObject.Find(name);
			if (target == null)
				Console.WriteLine("no active object named '" + name + "'");
			else
				target.SendMessage("OnClick");
		}
		else if (command.StartsWith("gui "))
		{
			GUILayout.Press(command.Substring(4).Trim());
		}
		else if (command.Length > 0)
		{
			Console.WriteLine("unknown command '" + command + "' (click NAME, gui TEXT)");
		}
	}
}

using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Starts the game as Unity would: builds the main scene, runs the player loop for the game seconds
/// given on the command line (default 30), then quits.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 30f;
		using (MainScene.StartServers())
		{
			MainScene.Build();
			Engine.RunSeconds(seconds);
			Engine.Quit();
		}
	}
}

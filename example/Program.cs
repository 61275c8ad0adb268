// The start: the player's lines on standard input; after each, the window's text and the world.
using System;
using System.IO;
using BepInEx.Bootstrap;
using SapTweaks.Example;

// The joining player is another machine in the game: its config lives apart.
Chainloader.ConfigPath = Path.Combine(AppContext.BaseDirectory, args is ["join", ..] ? "config-client" : "config");
Player.Start(args);
Console.Write(Player.Show());
while (Console.ReadLine() is { } line)
{
	Player.Do(line);
	Console.Write(Player.Show());
}

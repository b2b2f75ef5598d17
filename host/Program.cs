// The start: loads the Root scene and runs frames in real time until Application.Quit, or for --frames N.
// The console is the player's finger (PlayerConsole): it shows the top-most screen and carries out the typed lines.
using System;
using System.Threading;
using UnityEngine;

RootScene.Register();
Application.LoadLevel("Root");
int frames = args.Length == 2 && args[0] == "--frames" ? int.Parse(args[1]) : int.MaxValue;
PlayerConsole console = new PlayerConsole();
console.ReadConsole();
for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
{
	EngineLoop.Frame();
	console.AfterFrame();
	Thread.Sleep(TimeSpan.FromSeconds(EngineLoop.FrameStep));
}
Console.WriteLine("host: stopped after " + Time.frameCount + " frames");

// The start: loads the Root scene and runs frames in real time until Application.Quit, or for --frames N.
// When the game asks a new player for a user name, a line read from the console is typed into the username window.
using System;
using System.Threading;
using UnityEngine;

RootScene.Register();
Application.LoadLevel("Root");
int frames = args.Length == 2 && args[0] == "--frames" ? int.Parse(args[1]) : int.MaxValue;
bool canRead = true;
for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
{
	EngineLoop.Frame();
	GameManager game = UnityEngine.Object.FindObjectOfType<GameManager>();
	if (canRead && game != null && game.IsAskingForUsername)
	{
		string name = Console.ReadLine();
		if (name == null) canRead = false; else RootScene.AnswerUsername(name.Trim());
	}
	UsernameInterface confirm = UnityEngine.Object.FindObjectOfType<UsernameInterface>();
	if (confirm != null && confirm.newPlayerConfirmPanelGO.activeSelf && !confirm.IsNewPlayerConfirmed) confirm.BtnAction_NewPlayerConfirm();
	Thread.Sleep(TimeSpan.FromSeconds(EngineLoop.FrameStep));
}
Console.WriteLine("host: stopped after " + Time.frameCount + " frames");

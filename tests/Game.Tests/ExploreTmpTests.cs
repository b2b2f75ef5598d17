using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ExploreTmpTests : GameTest
{
	private readonly ITestOutputHelper _out;
	public ExploreTmpTests(ITestOutputHelper pOut) { _out = pOut; }

	[Fact]
	public void ExploreInventory()
	{
		GameManager gm = StartGame("Hero");
		MenuManager menu = MenuManager.Instance;
		Type("BtnAction_OpenHeroMenu");
		for (int i = 0; i < 40; i++)
		{
			EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); _console.AfterFrame(); return false; }, 30);
			TutorialPanel step = UnityEngine.Object.FindObjectOfType<TutorialPanel>();
			string line = null;
			if (step != null && _console.IsIdle)
			{
				TutorialObjectTracker arrow = step.GetComponentInChildren<TutorialObjectTracker>();
				Transform cont = step.transform.Find("ContinueButton");
				if (cont != null) line = "ContinueButton OnPointerClick";
				else if (arrow != null && arrow.targetGameObject != null) line = arrow.targetGameObject.name + " OnPointerClick";
				if (line != null) _console.Type(line);
			}
			_out.WriteLine(i + " top " + (menu.TopMostScreen != null ? menu.TopMostScreen.name : "-") + " step " + (step != null ? step.name : "-") + " typed " + line + " active " + TutorialManager.Instance.IsTutorialActive() + " done " + gm.playerData.InventoryTutorialComplete);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class BattleJobTests : GameTest
{
	private readonly ITestOutputHelper _out;
	public BattleJobTests(ITestOutputHelper pOut) { _out = pOut; }

	private string Top() { Panel p = MenuManager.Instance.TopMostScreen; return p == null ? "null" : p.name; }

	[Fact]
	public void Explore()
	{
		var sw = System.Diagnostics.Stopwatch.StartNew();
		GameManager gm = StartGame("Hero");
		_out.WriteLine("start " + sw.ElapsedMilliseconds);
		MenuManager menu = MenuManager.Instance;
		_out.WriteLine("top " + Top() + " level " + gm.playerData.PlayerLevel + " energy " + gm.playerData.PlayerEnergy);
		Type("Kingdom01-Citiy-01 BtnAction_SelectCity", () => menu.TopMostScreen is LevelStartWindow && !menu.__isInNavigationStackTransition);
		_out.WriteLine("top " + Top());
		LevelStartWindow lsw = (LevelStartWindow)menu.TopMostScreen;
		_out.WriteLine("party " + string.Join(",", gm.playerData.PlayerPartyMembersID) + " loaded " + lsw.AllHeroesLoaded);
		foreach (HeroReelObject h in lsw.heroMugshots) _out.WriteLine(h.name + " " + h.myCharacterData.id + " " + h.myCharacterData.charState + " " + h.gameObject.activeInHierarchy);
		Type("BtnAction_PlaySelectedLevel");
		for (int i = 0; i < 8; i++)
		{
			EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); _console.AfterFrame(); return false; }, 100);
			Gameplay g = gm.currentGameplay as Gameplay;
			if (menu.TopMostScreen is SlideshowInterface && ((SlideshowInterface)menu.TopMostScreen).btnNext.interactable) _console.Type("BtnAction_NextImage");
			_out.WriteLine(sw.ElapsedMilliseconds + " " + i + " top " + Top() + " scene " + Application.loadedLevelName + " energy " + gm.playerData.PlayerEnergy + " gp " + (g != null) + (g != null ? " running " + g.IsGameLoopRunning + " t " + Time.time + " auto " + g.IsAutoPlaying + " players " + g.AllPlayers.Length + " heart " + (g.castleHeart != null && g.castleHeart.myActor != null ? g.castleHeart.myActor.myActorData.health.ToString() : "-") : ""));
		}
	}
}

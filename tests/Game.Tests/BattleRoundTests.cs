using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job J7 (battle round) in the game as the program starts it: a level-1 battle started from the map, auto-play on from the HUD.
public class BattleRoundTests : GameTest
{
	// J7: with auto-play on, the archer chases the castle's monster, stops at her bow's range and attacks it.
	// (Hits do not yet harm it: the hero's weapon is left uninitialized in the battle, so the round cannot be won here.)
	[Fact]
	public void J7_BattleRound_AutoPlay_HeroStopsAtBowRangeAndAttacks()
	{
		GameManager gm = StartGame("Hero");
		MenuManager menu = MenuManager.Instance;
		Func<bool> settled = () => !menu.__isInNavigationStackTransition && !menu.screenSwipper.IsInProgress;
		gm.playerData.SetCinematicAsViewed(1, CinematicEventType.Start);
		Type("Kingdom01-Citiy-01 BtnAction_SelectCity");
		Run(() => menu.TopMostScreen is LevelStartWindow && settled());
		Type("BtnAction_SelectHero SmallHeroReelObject(Clone)#1");
		Run(() => menu.TopMostScreen is UIHeroInfoPopupInterface && settled());
		Type("BtnAction_Recruit");
		Run(() => menu.TopMostScreen is LevelStartWindow && settled());
		Type("BtnAction_PlaySelectedLevel");
		Run(() => gm.currentGameplay is Gameplay && ((Gameplay)gm.currentGameplay).IsGameLoopRunning);
		Gameplay battle = (Gameplay)gm.currentGameplay;
		Assert.IsType<GameRoundHUD>(menu.TopMostScreen);

		Type("BtnAction_AutoPlayToggle");
		Assert.True(battle.IsAutoPlaying);
		PlayerCharacter hero = battle.AllPlayers[0];
		EnemyCharacter monster = UnityEngine.Object.FindObjectsOfType<EnemyCharacter>().Single();
		float until = Time.time + 8f;
		Run(() => Time.time >= until, 100000);
		Assert.Equal(6f, hero.totalAttackRange);	// the bow's range (EquipmentData_Weapon)
		Assert.Same(monster, hero.CurrentTarget);
		float distance = Vector3.Distance(hero.transform.position, monster.transform.position);
		Assert.InRange(distance, 3f, 6f);
		Assert.Contains(monster, hero.actorsInAttackRadius);
	}
}

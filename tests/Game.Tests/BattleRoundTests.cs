using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job J7 (battle round) in the game as the program starts it: a level-1 battle started from the map, auto-play on from the HUD.
public class BattleRoundTests : GameTest
{
	// J7: with auto-play on, the archer stops at her bow's range, trades hits with the castle's monster until it dies, then
	// shoots the castle's heart down: the round is won, the win window opens and the next level is unlocked.
	[Fact]
	public void J7_BattleRound_AutoPlay_HeroKillsTheMonsterAndTheHeart_RoundWon()
	{
		GameManager gm = StartGame("Hero");
		MenuManager menu = MenuManager.Instance;
		Func<bool> settled = () => !menu.__isInNavigationStackTransition && !menu.screenSwipper.IsInProgress;
		gm.playerData.SetCinematicAsViewed(1, CinematicEventType.Start);
		gm.playerData.SinglePlayerTutorialComplete = true;	// a returning player: the first battle's tutorial is its own test
		Type("Kingdom01-Citiy-01 BtnAction_SelectCity");
		Run(() => menu.TopMostScreen is LevelStartWindow && settled());
		Type("BtnAction_SelectHero SmallHeroReelObject(Clone)#1");
		Run(() => menu.TopMostScreen is UIHeroInfoPopupInterface && settled());
		Type("BtnAction_Recruit");
		LevelStartWindow start = null;
		Run(() => (start = menu.TopMostScreen as LevelStartWindow) != null && settled() && start.btnPlay.interactable);
		Type("BtnAction_PlaySelectedLevel");
		Run(() => gm.currentGameplay is Gameplay && ((Gameplay)gm.currentGameplay).IsGameLoopRunning);
		Gameplay battle = (Gameplay)gm.currentGameplay;
		Assert.IsType<GameRoundHUD>(menu.TopMostScreen);

		Type("BtnAction_AutoPlayToggle");
		Assert.True(battle.IsAutoPlaying);
		PlayerCharacter hero = battle.AllPlayers[0];
		EnemyCharacter monster = UnityEngine.Object.FindObjectsOfType<EnemyCharacter>().Single();
		Actor heart = battle.castleHeart.myActor;
		Run(() => hero.actorsInAttackRadius.Contains(monster), 100000);
		Assert.Equal(6f, hero.totalAttackRange);	// the bow's range (EquipmentData_Weapon)
		Assert.InRange(Vector3.Distance(hero.transform.position, monster.transform.position), 3f, 6f);

		Run(() => monster.IsDead, 100000);
		Assert.True(hero.myActorData.health < hero.HealthMax);	// the monster hit back
		Run(() => menu.TopMostScreen is RoundWinWindow, 100000);
		Assert.True(heart.IsDead);
		Assert.False(hero.IsDead);
		Assert.Equal(2, gm.playerData.PlayerLevel);
		Assert.True(gm.playerData.GetCityStarLevel(2).unlocked);
	}
}

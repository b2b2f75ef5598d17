using UnityEngine;
using Xunit;

// The navigation rules every screen rests on, through MenuManager with the game's own windows:
// a push covers the screen below and a pop reveals it, a modal leaves it visible, pop-to and closing a
// deeper window, and navigation calls made during a transition taking their turn.
public class MenuManagerTests
{
	private static MenuManager NewMenuManager(out GameEventRecorder pRecorder)
	{
		EngineLoop.Reset();
		GameObject root = new GameObject("Root");
		root.AddComponent<GameEventManager>();
		pRecorder = root.AddComponent<GameEventRecorder>();
		Singleton<GameEventManager>.Instance.Subscribe(GameEventType.TopMostScreenChanged, pRecorder.OnGameEvent);
		return new GameObject("MenuManager").AddComponent<MenuManager>();
	}

	private static T NewPanel<T>() where T : Panel
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.AddComponent<Canvas>();
		return go.AddComponent<T>();
	}

	// Runs frames until the queued navigation is over, then one more for the end-of-frame destroys.
	private static void Settle(MenuManager pMenuManager)
	{
		Assert.True(EngineLoop.RunUntil(() => !pMenuManager.__isInNavigationStackTransition, 300));
		EngineLoop.Frame();
	}

	[Fact]
	public void PushHidesTheCoveredScreen_PopDestroysTheTopAndShowsItAgain()
	{
		GameEventRecorder recorder;
		MenuManager menu = NewMenuManager(out recorder);
		Panel castle = NewPanel<ReconnectWindow>();
		Panel map = NewPanel<EmailPromptWindow>();

		menu.PushToScreen(castle);
		menu.PushToScreen(map);
		Settle(menu);
		Assert.Same(map, menu.TopMostScreen);
		Assert.False(castle.gameObject.activeSelf);
		Assert.True(map.gameObject.activeSelf);
		Assert.True(map.canvasComponent.sortingOrder > castle.canvasComponent.sortingOrder);
		Assert.Equal(2, recorder.received.Count);

		menu.PopScreen();
		Settle(menu);
		Assert.True(map == null);
		Assert.Same(castle, menu.TopMostScreen);
		Assert.True(castle.gameObject.activeSelf);
		Assert.Equal(3, recorder.received.Count);

		menu.PopScreen();
		Settle(menu);
		Assert.Null(menu.TopMostScreen);
	}

	[Fact]
	public void ModalLeavesTheScreenVisible_ConfirmAcceptRunsAfterItsPop()
	{
		GameEventRecorder recorder;
		MenuManager menu = NewMenuManager(out recorder);
		Panel castle = NewPanel<ReconnectWindow>();
		UIConfirmWindowControl confirm = NewPanel<UIConfirmWindowControl>();
		Panel topWhenAccepted = null;
		bool closed = false;
		confirm.SetCallbackFunctions(delegate(object pData) { topWhenAccepted = menu.TopMostScreen; }, null, null, null);
		confirm.OnWindowClosed += delegate() { closed = true; };

		menu.PushToScreen(castle);
		menu.PresentModalScreen(confirm);
		Settle(menu);
		Assert.Same(confirm, menu.TopMostScreen);
		Assert.True(castle.gameObject.activeSelf);
		Assert.True(confirm.canvasComponent.sortingOrder > castle.canvasComponent.sortingOrder);

		confirm.BtnAction_Accept();
		Settle(menu);
		Assert.True(closed);
		Assert.Same(castle, topWhenAccepted);
		Assert.True(confirm == null);
		Assert.True(castle.gameObject.activeSelf);
	}

	[Fact]
	public void PopToScreenAndClosingADeeperWindowPopEverythingAboveIt()
	{
		GameEventRecorder recorder;
		MenuManager menu = NewMenuManager(out recorder);
		Panel castle = NewPanel<ReconnectWindow>();
		Panel hero = NewPanel<WrongUsernameWindow>();
		Panel info = NewPanel<RoomInfoWindow>();
		Panel warning = NewPanel<InactiveDefenceWarningWindow>();
		menu.PushToScreen(castle);
		menu.PushToScreen(hero);
		menu.PresentModalScreen(info);
		menu.PresentModalScreen(warning);

		menu.PopToScreen(typeof(ReconnectWindow), false, false);
		Settle(menu);
		Assert.Same(castle, menu.TopMostScreen);
		Assert.True(castle.gameObject.activeSelf);
		Assert.True(hero == null && info == null && warning == null);

		// A type that is not on the stack leaves it as it is.
		menu.PopToScreen(typeof(WrongUsernameWindow), true, true);
		Settle(menu);
		Assert.Same(castle, menu.TopMostScreen);

		// A window closing itself under a modal takes the modal with it.
		Panel hero2 = NewPanel<WrongUsernameWindow>();
		Panel info2 = NewPanel<RoomInfoWindow>();
		menu.PushToScreen(hero2);
		menu.PresentModalScreen(info2);
		Settle(menu);
		hero2.PopScreen();
		Settle(menu);
		Assert.Same(castle, menu.TopMostScreen);
		Assert.True(hero2 == null && info2 == null);
	}

	[Fact]
	public void CallsDuringATransitionWaitTheirTurn_CloseWindowNeverPopsAFullScreen()
	{
		GameEventRecorder recorder;
		MenuManager menu = NewMenuManager(out recorder);
		Panel castle = NewPanel<ReconnectWindow>();
		Panel worldMap = NewPanel<RoomInfoWindow>();
		menu.PushToScreen(castle);
		menu.PresentModalScreen(worldMap);
		Settle(menu);

		// As the world map window does: pop itself, then open the next window at once.
		Panel levelSelect = NewPanel<InactiveDefenceWarningWindow>();
		menu.PopScreen();
		menu.PresentModalScreen(levelSelect);
		Assert.True(menu.__isInNavigationStackTransition);
		Settle(menu);
		Assert.Same(levelSelect, menu.TopMostScreen);
		Assert.True(worldMap == null);

		// As the validation win window does: back to the round's screen, then close the window.
		menu.DisplayGameRoundGUI();
		menu.BtnAction_CloseWindow();
		Settle(menu);
		Assert.Same(castle, menu.TopMostScreen);
		Assert.Same(castle, menu.curUIHUD);
		Assert.True(levelSelect == null);

		// A screen name with no prefab leaves the stack as it is.
		menu.PresentModalScreenWithScreenName("Panel_NoSuchWindow");
		Settle(menu);
		Assert.Same(castle, menu.TopMostScreen);
	}
}

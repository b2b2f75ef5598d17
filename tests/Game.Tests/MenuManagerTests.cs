using UnityEngine;
using Xunit;

// The navigation rules every screen rests on, through MenuManager with the shipped screens as the game opens them
// (after the start the map is pushed over the castle builder): a modal leaves the screen under it visible and closing
// it reveals that screen, closing a window never pops a full screen, a screen name with no prefab leaves the stack as it
// is, calls made during a transition wait their turn, and popping to a screen takes everything above it.
public class MenuManagerTests : GameTest
{
	[Fact]
	public void ModalOverTheMap_CloseWindowClosesOnlyModals_UnknownNameLeavesTheStack()
	{
		StartGame("Alice");
		MenuManager menu = MenuManager.Instance;
		MetaMap2dInterface map = Assert.IsType<MetaMap2dInterface>(menu.TopMostScreen);
		Assert.Null(Object.FindObjectOfType<MapEditorInterface>());	// the castle builder, covered by the pushed map, is inactive

		Type("BtnAction_OpenOptions", () => menu.TopMostScreen is OptionsWindow && !menu.__isInNavigationStackTransition);
		OptionsWindow options = (OptionsWindow)menu.TopMostScreen;
		Assert.True(map.gameObject.activeSelf);
		Assert.True(options.canvasComponent.sortingOrder > map.canvasComponent.sortingOrder);

		Type("MenuManager BtnAction_CloseWindow", () => options == null && !menu.__isInNavigationStackTransition);
		Assert.Same(map, menu.TopMostScreen);
		Type("MenuManager BtnAction_CloseWindow", () => !menu.__isInNavigationStackTransition);
		Assert.Same(map, menu.TopMostScreen);

		menu.PresentModalScreenWithScreenName("Panel_NoSuchWindow");
		Run(() => !menu.__isInNavigationStackTransition);
		Assert.Same(map, menu.TopMostScreen);
	}

	[Fact]
	public void CallsDuringATransitionWaitTheirTurn_PopToScreenTakesEverythingAbove()
	{
		StartGame("Alice");
		MenuManager menu = MenuManager.Instance;
		MetaMap2dInterface map = Assert.IsType<MetaMap2dInterface>(menu.TopMostScreen);

		// the options window opened and closed in the same frame: the close waits for the opening
		menu.DisplayOptionsWindow();
		menu.BtnAction_CloseWindow();
		Assert.True(menu.__isInNavigationStackTransition);
		Run(() => !menu.__isInNavigationStackTransition);
		Assert.Same(map, menu.TopMostScreen);
		Assert.Null(Object.FindObjectOfType<OptionsWindow>());

		// two windows over the map, then back to the castle builder under it
		menu.DisplayOptionsWindow();
		menu.DisplayWrongUsernameWindow();
		Run(() => menu.TopMostScreen is WrongUsernameWindow && !menu.__isInNavigationStackTransition);
		menu.PopToScreen(typeof(MapEditorInterface), false, false);
		Run(() => !menu.__isInNavigationStackTransition);
		MapEditorInterface castle = Assert.IsType<MapEditorInterface>(menu.TopMostScreen);
		Assert.True(castle.gameObject.activeSelf);
		EngineLoop.Frame();	// the end-of-frame destroys
		Assert.True(map == null);
		Assert.Null(Object.FindObjectOfType<OptionsWindow>());
		Assert.Null(Object.FindObjectOfType<WrongUsernameWindow>());
	}
}

/*
 * Drives the menus of "Main" as BootScene.BuildMain builds them. Each test registers a "Main"
 * loader that sets the screens field, loads the scene, and runs frames until a screen is current
 * and out of transition. The tests cover stacked notification popups, a screen's help scene
 * stepped through once, and a screen request made during a transition.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The menus of the "Main" scene as BootScene builds them. The login through them to the hub is
/// StartTests' test.
/// </summary>
public class MenuScreensTests
{
	/// <summary>
	/// Set inside the registered scene loader, so it stays null until "Main" has loaded.
	/// </summary>
	private MenusScreensManager screens;

	public MenuScreensTests()
	{
		GameHarness.ResetEngine();
	}

	private bool Opened(MenuScreenType screenName)
	{
		// Gives up after 500 frames and returns false, so a screen that never opens fails the
		// assert instead of running on.
		return EngineLoop.RunUntil(() => screens != null && screens.ActualScreen == screenName && !screens.IsInTransition(), 500);
	}

	[Fact]
	public void NotificationsStackAndEachButtonClosesOne()
	{
		EngineLoop.RegisterScene("Main", () => screens = BootScene.BuildMain(MenuScreenType.None));
		Application.LoadLevel("Main");
		EngineLoop.Frame();
		MenuPopup_Notification notification = BootScene.Notification;
		List<string> retried = new List<string>();
		foreach (string title in new[] { "First", "Second" })
		{
			// Each notification is pushed with a retry callback that records its own title, so the
			// order of the Yes clicks can be checked.
			MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
			((MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup()).SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, title, "", () => retried.Add(title), null);
			EngineLoop.RunFrames(2);
		}
		Assert.Equal(2, notification.PopupCount);
		Assert.Equal("Second", notification.Title.text);
		// While a popup is up, the screen's canvas group does not take raycasts.
		Assert.False(screens.ScreenCanvasGroup.blocksRaycasts);

		// The first click answers the top popup, "Second"; the same popup object then shows the
		// one below it.
		notification.YesButtonClick();
		EngineLoop.RunFrames(2);
		Assert.Equal(new[] { "Second" }, retried);
		Assert.Same(notification, MenusPopupsManager.Instance.CurrentMenuPopup());
		Assert.Equal("First", notification.Title.text);

		notification.YesButtonClick();
		EngineLoop.RunFrames(2);
		Assert.Equal(new[] { "Second", "First" }, retried);
		Assert.Null(MenusPopupsManager.Instance.CurrentMenuPopup());
		Assert.False(notification.gameObject.activeSelf);
		// With the stack empty, the popup is inactive and the screen takes raycasts again.
		Assert.True(screens.ScreenCanvasGroup.blocksRaycasts);
	}

	[Fact]
	public void ScreenHelpRunsStepByStepOnceAndIsThenDone()
	{
		// Counts loads of the help scene, so that reopening the Shop can be shown not to load it
		// again.
		int tutoScenesLoaded = 0;
		List<GameObject> steps = null;
		EngineLoop.RegisterScene("Main", () =>
		{
			screens = BootScene.BuildMain(MenuScreenType.Shop);
			BootScene.AddScreenLoader(screens, MenuScreenType.Shop, "Shop_Additive");
			BootScene.AddScreenLoader(screens, MenuScreenType.Gacha, "Gacha_Additive");
		});
		EngineLoop.RegisterScene("ShopTuto_Additive", () =>
		{
			tutoScenesLoaded++;
			MenuHelp help = new GameObject("Shop help").AddComponent<MenuHelp>();
			steps = new List<GameObject> { new GameObject("Step 1"), new GameObject("Step 2") };
			help.ToDisplay = steps;
		});
		Application.LoadLevel("Main");

		Assert.True(Opened(MenuScreenType.Shop));
		Assert.True(HelpManager.Instance.IsDisplayingHelp());
		Assert.True(steps[0].activeSelf);
		Assert.False(steps[1].activeSelf);

		// A click hides the shown step and shows the next one; pausing hides the current step.
		// After resuming, a click on the last step ends the help and saves ShopTutoDone.
		HelpManager.Instance.TutoClicked();
		Assert.False(steps[0].activeSelf);
		Assert.True(steps[1].activeSelf);
		HelpManager.Instance.Pausehelp();
		Assert.True(HelpManager.Instance.IsInPause);
		Assert.False(steps[1].activeSelf);
		HelpManager.Instance.ResumeHelp();
		HelpManager.Instance.TutoClicked();
		Assert.False(HelpManager.Instance.IsDisplayingHelp());
		Assert.True(SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.ShopTutoDone));

		screens.OpenScreenWithName(MenuScreenType.Gacha);
		Assert.True(Opened(MenuScreenType.Gacha));
		screens.OpenScreenWithName(MenuScreenType.Shop);
		Assert.True(Opened(MenuScreenType.Shop));
		// With ShopTutoDone saved, reopening the Shop leaves the load count at 1 and no MenuHelp
		// in the scene.
		Assert.Equal(1, tutoScenesLoaded);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<MenuHelp>());
	}

	/// <summary>
	/// A second screen asked for while the transition still covers the first: the first one opens, and
	/// the history holds the old screen once.
	/// </summary>
	[Fact]
	public void AScreenAskedForWhileTheTransitionCoversTheOldOneIsIgnored()
	{
		EngineLoop.RegisterScene("Main", () =>
		{
			screens = BootScene.BuildMain(MenuScreenType.Shop);
			BootScene.AddScreenLoader(screens, MenuScreenType.Shop, "Shop_Additive");
			BootScene.AddScreenLoader(screens, MenuScreenType.Gacha, "Gacha_Additive");
			BootScene.AddScreenLoader(screens, MenuScreenType.CollectionMain, "Collection_Additive");
		});
		Application.LoadLevel("Main");
		Assert.True(Opened(MenuScreenType.Shop));

		screens.OpenScreenWithName(MenuScreenType.Gacha);
		EngineLoop.Frame();
		// The screen manager is still in the transition to Gacha after one frame. This request is
		// dropped rather than queued, so Gacha, not CollectionMain, is the screen that opens.
		screens.OpenScreenWithName(MenuScreenType.CollectionMain);
		Assert.True(Opened(MenuScreenType.Gacha));
		screens.OpenScreenWithName(MenuScreenType.Shop);
		Assert.True(Opened(MenuScreenType.Shop));
		Assert.Equal(MenuScreenType.None, screens.PreviousScreen);
	}
}

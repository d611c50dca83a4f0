/*
 * Builds a panel with an image, a start rect at the origin and an end rect at (100, 50) scaled 2x,
 * then steps the engine loop frame by frame to check the tween's position, scale, alpha and
 * activity.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TweenForUiTests
{
	private readonly GameObject panel;
	private readonly TweenForUi tween;

	public TweenForUiTests()
	{
		// xUnit creates a new instance for each test, so resetting here gives every test a fresh
		// engine before its objects exist.
		GameHarness.ResetEngine();
		RectTransform start = new GameObject("Start").AddComponent<RectTransform>();
		RectTransform end = new GameObject("End").AddComponent<RectTransform>();
		end.anchoredPosition = new Vector2(100f, 50f);
		end.localScale = new Vector3(2f, 2f, 1f);
		panel = new GameObject("Panel");
		panel.AddComponent<Image>();
		tween = panel.AddComponent<TweenForUi>();
		tween.startTransform = start;
		tween.endTransform = end;
		tween.useScaleTween = true;
		tween.useAlphaTween = true;
		tween.startAlpha = 0f;
		tween.endAlpha = 1f;
		tween.easeType = LeanTweenType.linear;
		tween.delay = 0.5f;
	}

	[Fact]
	public void AnimateMovesScalesAndFadesToTheEndOverFrames()
	{
		// Starting inactive shows that Animate activates the panel.
		panel.SetActive(false);
		tween.Animate();
		Assert.True(panel.activeSelf);
		Assert.Equal(0f, tween.selfGraphic.color.a);

		// The 0.5 s delay, then half of the 1 s animation.
		EngineLoop.RunFrames(50);
		// Linear easing from 0 to 100 puts x near 50 at the halfway point, and alpha from 0 to 1
		// puts it near 0.5.
		Assert.InRange(tween.selfRectTransform.anchoredPosition.x, 45f, 55f);
		Assert.InRange(tween.selfGraphic.color.a, 0.45f, 0.55f);
		Assert.True(LeanTween.isTweening(panel));

		// These frames run past the end, so exact end values are expected.
		EngineLoop.RunFrames(30);
		Assert.Equal(new Vector2(100f, 50f), tween.selfRectTransform.anchoredPosition);
		Assert.Equal(new Vector3(2f, 2f, 1f), tween.selfRectTransform.localScale);
		Assert.Equal(1f, tween.selfGraphic.color.a);
		Assert.False(LeanTween.isTweening(panel));
		Assert.Equal(0, EngineLoop.LoggedErrors);
	}

	[Fact]
	public void AFadeAloneStartsFromTheStartAlpha()
	{
		tween.useMoveTween = false;
		tween.useScaleTween = false;
		tween.Animate();
		Assert.Equal(0f, tween.selfGraphic.color.a);

		EngineLoop.RunFrames(80);
		Assert.Equal(1f, tween.selfGraphic.color.a);
		// With movement off, the position stays at a new rect's default of zero.
		Assert.Equal(Vector2.zero, tween.selfRectTransform.anchoredPosition);
	}

	[Fact]
	public void AnimateReversedEndsAtTheStartAndDeactivates()
	{
		tween.desactivateOnAnimateReversedEnd = true;
		tween.AnimateReversed();
		// The reversed run starts at the end values.
		Assert.Equal(new Vector2(100f, 50f), tween.selfRectTransform.anchoredPosition);

		EngineLoop.RunFrames(80);
		Assert.False(panel.activeSelf);
		Assert.Equal(Vector2.zero, tween.selfRectTransform.anchoredPosition);
		Assert.Equal(Vector3.one, tween.selfRectTransform.localScale);
	}
}

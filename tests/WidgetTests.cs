/*
 * Builds GameObjects by hand, attaches each widget script with its fields set directly or through
 * MainScene.SetField, then runs the engine for a frame or a span of seconds. Each test then checks
 * the resulting text, textures, layout or visibility. Child makes a named child GameObject holding
 * a single component and returns that component, so it can be wired into the widget's fields.
 * CoinsToBubbles is checked as a static calculation with no objects at all.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

/// <summary>
/// J30: the widget scripts, put on GameObjects as a scene would, in the running loop.
/// </summary>
public class WidgetTests
{
	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject g = new GameObject(name);
		g.transform.SetParent(parent.transform);
		return g.AddComponent<T>();
	}

	/// <summary>
	/// Values of 1000 and above are shortened with K, M or B to the given decimals: 1500 becomes
	/// 1.5K, 1234567 becomes 1.23M and 3000000000 becomes 3.0B. Smaller values, fractions and
	/// negatives are left as written, and text that is not a number becomes 0.
	/// </summary>
	[Theory]
	[InlineData("1500", 1, "1.5K")]
	[InlineData("999", 0, "999")]
	[InlineData("1234567", 2, "1.23M")]
	[InlineData("3000000000", 1, "3.0B")]
	[InlineData("12.5", 1, "12.5")]
	[InlineData("-2000", 0, "-2000")]
	[InlineData("many", 1, "0")]
	public void HumanReadableNumbersShortensItsLabel(string label, int decimals, string shown)
	{
		Game.Fresh();
		GameObject g = new GameObject("Steps");
		g.AddComponent<Text>().text = label;
		MainScene.SetField(g.AddComponent<HumanReadableNumbers>(), "NumberOfDecimalPlaces", decimals);
		// One frame is needed because the label is rewritten while the loop runs, not when the
		// component is added.
		Engine.RunFrames(1);
		Assert.Equal(shown, g.GetComponent<Text>().text);
	}

	/// <summary>
	/// The version fills {0} and the second placeholder receives a further value. Text without
	/// placeholders is replaced by the version alone. No frame is run, so the text is set as soon
	/// as the component is added.
	/// </summary>
	[Theory]
	[InlineData("v{0} ({1})", "v3.1 (77ff127)")]
	[InlineData("Version {0}", "Version 3.1")]
	[InlineData("version here", "3.1")]
	public void CurrentBundleVersionFillsItsText(string text, string shown)
	{
		Game.Fresh();
		GameObject g = new GameObject("Version");
		g.AddComponent<Text>().text = text;
		g.AddComponent<CurrentBundleVersion>();
		Assert.Equal(shown, g.GetComponent<Text>().text);
	}

	[Fact]
	public void SliderWithValueShowsTheSlidersValue()
	{
		Game.Fresh();
		GameObject g = new GameObject("Distance");
		Slider slider = g.AddComponent<Slider>();
		slider.maxValue = 2000;
		slider.value = 1234.5f;
		SliderWithValue widget = g.AddComponent<SliderWithValue>();
		widget.text = Child<Text>(g, "Label");
		widget.unit = "m";
		Engine.RunFrames(1);
		// The value is shown with a thousands separator and two decimals, followed by the unit.
		// Once the first frame has run, a new slider value updates the text with no further frame.
		Assert.Equal("1,234.50 m", widget.text.text);
		slider.value = 3;
		Assert.Equal("3.00 m", widget.text.text);
	}

	[Fact]
	public void DayNightControllerSwapsToNightTexturesAndStars()
	{
		Game.Fresh();
		Material sky = new Material((Shader)null);
		Texture day = new Texture(), night = new Texture(), hillDay = new Texture(), hillNight = new Texture();
		GameObject hill = new GameObject("Hill");
		hill.AddComponent<MeshRenderer>();
		GameObject stars = new GameObject("Stars");
		GameObject g = new GameObject("World");
		DayNightController c = g.AddComponent<DayNightController>();
		// A change of _isDay takes effect within one frame. Day puts the day textures on the
		// materials and on the other objects' renderers and hides the stars; night swaps both sets
		// and shows the stars.
		MainScene.SetField(c, "_isDay", true);
		MainScene.SetField(c, "_materials", new[] { sky });
		MainScene.SetField(c, "_dayTextures", new[] { day });
		MainScene.SetField(c, "_nightTextures", new[] { night });
		MainScene.SetField(c, "_othersObjects", new[] { hill });
		MainScene.SetField(c, "_othersDayTextures", new[] { hillDay });
		MainScene.SetField(c, "_othersNightTextures", new[] { hillNight });
		MainScene.SetField(c, "_stars", stars);
		Engine.RunFrames(1);
		Assert.Same(day, sky.mainTexture);
		Assert.Same(hillDay, hill.GetComponent<MeshRenderer>().material.mainTexture);
		Assert.False(stars.activeSelf);

		MainScene.SetField(c, "_isDay", false);
		Engine.RunFrames(1);
		Assert.Same(night, sky.mainTexture);
		Assert.Same(hillNight, hill.GetComponent<MeshRenderer>().material.mainTexture);
		Assert.True(stars.activeSelf);
	}

	[Fact]
	public void ProgressSegmentsSpreadTheirCircleAndAddUpTheirFills()
	{
		Game.Fresh();
		GameObject g = new GameObject("Progress");
		ProgressSegmentController p = g.AddComponent<ProgressSegmentController>();
		p.visibleCount = 4;
		p.segments = Enumerable.Range(0, 5).Select(i =>
		{
			CircleSegment s = Child<CircleSegment>(g, "Segment" + i);
			s.background = Child<Image>(s.gameObject, "Background");
			s.fill = Child<Image>(s.gameObject, "Fill");
			s.border = Child<Image>(s.gameObject, "Border");
			s.MainColor = Color.red;
			return s;
		}).ToArray();
		p.layouts = Enumerable.Range(0, 5).Select(i => new ProgressSegmentController.UserLayout { layoutGameObject = new GameObject("Layout" + i), users = new QuestUserInfo[0] }).ToArray();
		p.totalProgressImage = Child<Image>(g, "Total");
		p.percentageText = Child<Text>(g, "Percent");
		p.Init();
		p.UpdateMemberProgress(0, 1f);
		p.UpdateMemberProgress(1, 1f);
		p.UpdateMemberProgress(2, 0.5f);
		Engine.RunFrames(1);

		// With five segments and visibleCount 4, the fifth stays inactive, and of the layouts only
		// index 3, the last visible one, is active.
		Assert.Equal(new[] { true, true, true, true, false }, p.segments.Select(s => s.gameObject.activeSelf));
		Assert.Equal(new[] { false, false, false, true, false }, p.layouts.Select(l => l.layoutGameObject.activeSelf));
		// Each visible segment covers a quarter of the circle. Segment 1 is therefore rotated to
		// 270 degrees, and its border is rotated to the same angle.
		Assert.Equal(270f, p.segments[1].transform.rotation.eulerAngles.z, 2);
		Assert.Equal(270f, p.segments[1].border.transform.localRotation.eulerAngles.z, 2);
		// Member 2 at 0.5 fills 0.5 × 0.25 = 0.125 of the circle. The total is (1 + 1 + 0.5) / 4 =
		// 0.625, shown as "62%", so the fraction is cut down rather than rounded up to 63.
		Assert.Equal(0.125f, p.segments[2].fill.fillAmount, 5);
		Assert.Equal(0.25f, p.segments[3].background.fillAmount, 5);
		Assert.Equal(Color.red, p.segments[0].fill.color);
		Assert.Equal(0.625f, p.totalProgressImage.fillAmount, 5);
		Assert.Equal("62%", p.percentageText.text);
	}

	[Fact]
	public void MultisegmentBarViewLaysOutItsSegments()
	{
		Game.Fresh();
		GameObject bar = new GameObject("Bar");
		((RectTransform)bar.transform).sizeDelta = new Vector2(200, 20);
		// Each entry is the segment Image's RectTransform (the label's parent), kept in creation
		// order.
		RectTransform[] children = Enumerable.Range(0, 4).Select(i => (RectTransform)Child<Text>(Child<Image>(bar, "Segment" + i).gameObject, "Label").transform.parent).ToArray();
		MultisegmentBarView view = bar.AddComponent<MultisegmentBarView>();
		Engine.RunFrames(1);
		// The last child is segment 0; segments 1.. are drawn largest first on top of it.
		view.SetGraphData(10, new List<float> { 5, 1, 3 });

		// The 200-pixel bar stands for the maximum of 10, and widths accumulate: 5 gives 100, 5 +
		// 3 gives 160, 5 + 3 + 1 gives 180. The unused first child is hidden and its label is
		// empty.
		Assert.Equal(new[] { 190f, 160f, 180f, 100f }, children.Select(c => c.sizeDelta.x));
		Assert.Equal(new[] { "", "3", "1", "5" }, children.Select(c => c.GetComponentInChildren<Text>(true).text));
		Assert.False(children[0].gameObject.activeSelf);
		Assert.Equal(new[] { children[0], children[2], children[1], children[3] }, bar.transform.Cast<RectTransform>());

		// A segment hidden by fewer values adds nothing to the widths of the others.
		view.SetGraphData(10, new List<float> { 5, 1 });
		// With two values, the segment for 1 is (5 + 1) / 10 × 200 = 120 pixels.
		Assert.Equal(120f, children[2].sizeDelta.x);
		// As fractions of the maximum, two equal values stay below a larger one.
		MainScene.SetField(view, "ShowAsPercentage", true);
		view.SetGraphData(10, new List<float> { 5, 0, 0, 3 });
		Assert.Equal(new[] { 160f, 170f, 180f, 100f }, children.Select(c => c.sizeDelta.x));
	}

	[Fact]
	public void WidgetVisibilitySlidesBetweenItsPositions()
	{
		Game.Fresh();
		bool blocked = false;
		// The widget raises disableInteraction while shown and enableInteraction once hidden;
		// blocked tracks which one came last. It starts hidden: inactive, at HideAnchoredPos, with
		// the dismiss button not interactable.
		GlobalDispatcher.monster.to.disableInteraction += () => blocked = true;
		GlobalDispatcher.monster.to.enableInteraction += () => blocked = false;
		GameObject g = new GameObject("Panel");
		WidgetVisibility w = g.AddComponent<WidgetVisibility>();
		w.WidgetRect = (RectTransform)g.transform;
		w.ShowAnchoredPos = new Vector2(0, 100);
		w.HideAnchoredPos = new Vector2(0, -500);
		w.HidePivot = new Vector2(0.5f, 1f);
		w.DismissButton = Child<Button>(g, "Dismiss");
		Engine.RunFrames(1);
		Assert.False(g.activeSelf);
		Assert.Equal(new Vector2(0, -500), w.WidgetRect.anchoredPosition);
		Assert.False(w.DismissButton.interactable);

		w.Toggle();
		Engine.RunSeconds(0.2f);
		// 0.2 seconds lets the slide finish. When shown, the widget sits at ShowAnchoredPos with a
		// centred pivot; when hidden, it returns to HideAnchoredPos and HidePivot.
		Assert.True(g.activeSelf && w.Showing && blocked && w.DismissButton.interactable);
		Assert.Equal(new Vector2(0, 100), w.WidgetRect.anchoredPosition);
		Assert.Equal(new Vector2(0.5f, 0.5f), w.WidgetRect.pivot);

		w.Toggle();
		Engine.RunSeconds(0.2f);
		Assert.False(g.activeSelf || w.Showing || blocked || w.DismissButton.interactable);
		Assert.Equal(new Vector2(0, -500), w.WidgetRect.anchoredPosition);
		Assert.Equal(new Vector2(0.5f, 1f), w.WidgetRect.pivot);
	}

	[Fact]
	public void LoadingTextRandomizerPicksOneOfItsLinesEachPeriod()
	{
		Game.Fresh();
		GameObject g = new GameObject("Loading");
		Text text = g.AddComponent<Text>();
		text.text = "Loading";
		text.enabled = false;
		LoadingTextRandomizer r = g.AddComponent<LoadingTextRandomizer>();
		MainScene.SetField(r, "QuipDisplayText", text);
		MainScene.SetField(r, "QuipFrequency", 1f);
		// The private quips array is read by reflection, so the test knows which lines are
		// allowed.
		string[] quips = (string[])typeof(LoadingTextRandomizer).GetField("quips", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(r);
		// Before one QuipFrequency period ends, the text is enabled but still reads "Loading". By
		// 1.1 seconds it holds one of the quips.
		Engine.RunSeconds(0.9f);
		Assert.True(text.enabled);
		Assert.Equal("Loading", text.text);
		Engine.RunSeconds(0.2f);
		Assert.Contains(text.text, quips);
	}

	/// <summary>
	/// For 100 over 4 bubbles, the weights 1, 1/2, 1/3 and 1/4 add up to 25/12, giving exactly 48,
	/// 24, 16, 12. Where shares are not whole, as with 10 over 3, the expected split 6, 3, 1 still
	/// adds up to the reward. Zero bubbles give an empty array, and the sum check is skipped.
	/// </summary>
	[Theory]
	[InlineData(10, 3, new[] { 6, 3, 1 })]
	[InlineData(2, 5, new[] { 1, 1, 0, 0, 0 })]
	[InlineData(100, 4, new[] { 48, 24, 16, 12 })]
	[InlineData(0, 3, new[] { 0, 0, 0 })]
	[InlineData(5, 0, new int[0])]
	public void CoinsToBubblesSplitsARewardByHarmonicWeights(int reward, int bubbles, int[] split)
	{
		int[] coins = CoinsToBubbles.CalculateDistribution(reward, bubbles);
		Assert.Equal(split, coins);
		if (bubbles > 0) Assert.Equal(reward, coins.Sum());
	}
}

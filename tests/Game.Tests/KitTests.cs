// Jobs of the Twitchy UI and animation kit, through the kit's own code on the player loop.
using System.Collections.Generic;
using ListScrollerCollections;
using Newtonsoft.Json.Linq;
using Twitchy;
using Twitchy.Animation;
using Twitchy.Localization;
using Twitchy.UI;
using Twitchy.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class KitAnimationTests : EngineTest
	{
		// A TwitchyTransformDynamic with a rest state 0 and a state 1 that moves its object to (0, 100, 0) over 0.5 s.
		static string Mover(string name)
		{
			// Every per-state array holds stateNum (2) entries, with index 0 as the rest pose.
			// State 1 also turns 90 degrees around z and scales to 2, not only the move.
			return @"{ ""name"": """ + name + @""", ""components"": [ { ""type"": ""TwitchyTransformDynamic"", ""fields"": {
				""nextChangerAry"": [], ""AfterAnimChangerAry"": [], ""stateNum"": 2, ""intervalTimes"": [0.5, 0.5],
				""animStates"": [""AtAnimationEnd"", ""AtAnimationEnd""],
				""isStateMoveAnim"": [true, true], ""isStateMoveLocal"": [true, true], ""isStateMoveByDelta"": [false, false],
				""stateTargetPosDeltas"": [[0,0,0], [0,0,0]], ""stateTargetPos"": [[0,0,0], [0,100,0]],
				""isStateRotAnim"": [false, true], ""isStateRotLocal"": [true, true], ""stateTargetRots"": [[0,0,0], [0,0,90]],
				""isStateScaleAnim"": [false, true], ""stateTargetScales"": [[1,1,1], [2,2,2]],
				""items"": [ { ""ref"": """ + name + @""" } ] } } ] }";
		}

		// Two layers: A and B, then C.
		static GameObject Panel()
		{
			new GameObject("FrameHelper").AddComponent<TwitchyFrameHelper>();
			// accumulativeLayerSizes [0, 2, 3] makes layer 0 animations 0..1 (A and B) and layer 1
			// animation 2 (C).
			var prefab = Prefab.Read(JObject.Parse(@"{ ""name"": ""Panel"", ""components"": [ { ""type"": ""TwitchyAnimationController"", ""fields"": {
				""nextChangerAry"": [], ""AfterAnimChangerAry"": [], ""accumulativeLayerSizes"": [0, 2, 3],
				""animations"": [ { ""ref"": ""A"", ""component"": ""TwitchyTransformDynamic"" }, { ""ref"": ""B"", ""component"": ""TwitchyTransformDynamic"" },
					{ ""ref"": ""C"", ""component"": ""TwitchyTransformDynamic"" } ] } } ],
				""children"": [ " + Mover("A") + ", " + Mover("B") + ", " + Mover("C") + " ] }"));
			// One linear 0-to-1 curve is added for each of the two states, on the prefab before it
			// is instantiated.
			foreach (var dynamic in prefab.GetComponentsInChildren<TwitchyTransformDynamic>(true))
				for (int i = 0; i < 2; i++) dynamic.AnimCurves.Add(AnimationCurve.Linear(0f, 0f, 1f, 1f));
			var panel = Object.Instantiate(prefab);
			// One frame lets the new components run Start before any state is requested.
			PlayerLoop.Frame();
			return panel;
		}

		[Fact]
		public void ControllerRunsItsLayersToTheRequestedStateAndCallsBackOnceAtTheEnd()
		{
			var panel = Panel();
			var controller = panel.GetComponent<TwitchyAnimationController>();
			Transform a = panel.transform.Find("A"), c = panel.transform.Find("C");
			int calls = 0;
			Vector3 cAtCallback = Vector3.zero;
			controller.AcceptSetRequestedStateIndex(1, () => { calls++; cAtCallback = c.localPosition; });

			PlayerLoop.RunSeconds(0.3f);
			Assert.Equal(0, calls);
			// A move of 0.5 s that is 0.3 s in is about 60 up on a linear curve, and the range
			// allows for frame steps. C, in the second layer, has not caught up with A.
			Assert.InRange(a.localPosition.y, 10f, 90f);
			Assert.True(c.localPosition.y < a.localPosition.y, "the second layer starts after the first");

			PlayerLoop.RunSeconds(1f);
			Assert.Equal(1, calls);
			// Reading C at callback time shows that the callback waits for the last layer to
			// finish.
			Assert.Equal(new Vector3(0f, 100f, 0f), cAtCallback);
			Assert.Equal(new Vector3(2f, 2f, 2f), a.localScale);
			Assert.InRange(a.localEulerAngles.z, 89.9f, 90.1f);
			Assert.Equal(1, controller.CurrentStateIndex);
			Assert.All(controller.Animations, anim => Assert.Equal(1, anim.CurrentStateIndex));

			// Once the time-out has passed, the callback still counts one call.
			PlayerLoop.RunSeconds(6f); // past the controller's time-out
			Assert.Equal(1, calls);
		}

		[Fact]
		public void DynamicStopsOnRequestAndResetsToWhereItStands()
		{
			var panel = Panel();
			var a = panel.transform.Find("A");
			var dynamic = a.GetComponent<TwitchyTransformDynamic>();
			dynamic.RequestedStateIndex = 1;
			PlayerLoop.RunSeconds(0.25f);
			dynamic.AcceptStopAllAnimation();
			float stoppedAt = a.localPosition.y;
			Assert.InRange(stoppedAt, 20f, 80f);
			PlayerLoop.RunSeconds(1f);
			Assert.Equal(stoppedAt, a.localPosition.y);

			dynamic.AcceptReset(); // starts again from where it stands
			// Setting CurrentStateIndex applies that state's pose at once, so y reads 0 without a
			// frame.
			dynamic.CurrentStateIndex = 0;
			Assert.Equal(0f, a.localPosition.y);
			dynamic.RequestedStateIndex = 1;
			PlayerLoop.RunSeconds(1f);
			Assert.Equal(100f, a.localPosition.y);
		}

		[Fact]
		public void RotationsTurnUntilStopped()
		{
			var go = Prefab.Read(JObject.Parse(@"{ ""name"": ""Wheel"", ""components"": [ { ""type"": ""TwitchySimple360Rotation"",
				""fields"": { ""speed"": 90, ""isYRot"": false, ""isZRot"": true, ""items"": [ { ""ref"": """" } ] } } ] }"));
			var wheel = Object.Instantiate(go);
			var rotation = wheel.GetComponent<TwitchySimple360Rotation>();
			rotation.StartAnimation();
			PlayerLoop.RunSeconds(0.5f);
			float z = wheel.transform.localEulerAngles.z;
			// A speed of 90 degrees per second over 0.5 s is about 45 degrees.
			Assert.InRange(z, 40f, 50f);
			rotation.StopAnimation();
			PlayerLoop.RunSeconds(0.5f);
			Assert.Equal(z, wheel.transform.localEulerAngles.z);

			// TwitchyTransformDynamicAdv: an Animate state that turns by 90 degrees each half second keeps turning.
			new GameObject("FrameHelper").AddComponent<TwitchyFrameHelper>();
			// The suffixed "Values" fields and isStateRotByDelta make state 1 turn 90 degrees from
			// wherever the object stands, each 0.5 s.
			var spinnerPrefab = Prefab.Read(JObject.Parse(@"{ ""name"": ""Spinner"", ""components"": [ { ""type"": ""TwitchyTransformDynamicAdv"", ""fields"": {
				""nextChangerAry"": [], ""AfterAnimChangerAry"": [], ""stateNum"": 2, ""intervalTimes"": [0.5, 0.5], ""animStates"": [""AtAnimationEnd"", ""Animate""],
				""isStateMoveAnim"": [false, false], ""isStateMoveLocal"": [true, true], ""isStateMoveByDelta"": [true, true], ""stateTargetPossValues"": [[0,0,0], [0,0,0]],
				""isStateRotAnim"": [false, true], ""isStateRotLocal"": [true, true], ""isStateRotByDelta"": [true, true], ""stateTargetRotsValues"": [[0,0,0], [0,0,90]],
				""isStateScaleAnim"": [false, false], ""stateTargetScalesValues"": [[1,1,1], [1,1,1]], ""items"": [ { ""ref"": """" } ] } } ] }"));
			var spinnerDynamic = spinnerPrefab.GetComponent<TwitchyTransformDynamicAdv>();
			spinnerDynamic.AnimCurves.Add(AnimationCurve.Linear(0f, 0f, 1f, 1f));
			spinnerDynamic.AnimCurves.Add(AnimationCurve.Linear(0f, 0f, 1f, 1f));
			var spinner = Object.Instantiate(spinnerPrefab).GetComponent<TwitchyTransformDynamicAdv>();
			spinner.RequestedStateIndex = 1;
			PlayerLoop.RunSeconds(0.8f);
			float turned = spinner.transform.localEulerAngles.z;
			// In 0.8 s the turn reaches about 144 degrees, past a single 90 step, so the Animate
			// state repeats. It also stays in state 1 while repeating.
			Assert.InRange(turned, 110f, 160f);
			Assert.Equal(1, spinner.CurrentStateIndex);
			spinner.AcceptStopAllAnimation();
			PlayerLoop.RunSeconds(0.5f);
			Assert.Equal(turned, spinner.transform.localEulerAngles.z);
		}

		[Fact]
		public void ChangersPulseSwingRecolourAndPlayUntilStopped()
		{
			new GameObject("FrameHelper").AddComponent<TwitchyFrameHelper>();
			var prefab = Prefab.Read(JObject.Parse(@"{ ""name"": ""Kit"", ""children"": [
				{ ""name"": ""Pulse"", ""components"": [ { ""type"": ""TwitchyInstantScaleAnimation"", ""fields"": { ""nextChangerAry"": [], ""AfterAnimChangerAry"": [],
					""targetRatioIncrease"": [1, 1, 1], ""intervalTime"": 1, ""stateAry"": [""Rest"", ""Animate""] } } ] },
				{ ""name"": ""Swing"", ""components"": [ { ""type"": ""TwitchyInstantSwingAnimation"", ""fields"": { ""nextChangerAry"": [], ""AfterAnimChangerAry"": [],
					""targetDelta"": [0, 10, 0], ""intervalTime"": 1, ""stateAry"": [""None"", ""Animate""], ""animatedGO"": { ""ref"": ""Swing"" } } } ] },
				{ ""name"": ""Tint"", ""rect"": true, ""components"": [ { ""type"": ""Image"" }, { ""type"": ""TwitchyImageColorDynamic"", ""fields"": {
					""nextChangerAry"": [], ""AfterAnimChangerAry"": [], ""stateNum"": 2, ""intervalTimes"": [0.5, 0.5], ""animStates"": [""AtAnimationEnd"", ""AtAnimationEnd""],
					""isStateChangeRGBOnly"": [false, false], ""isStateChangeAplhaOnly"": [false, false], ""stateColors"": [[1, 1, 1, 1], [1, 0, 0, 1]],
					""graphics"": [ { ""ref"": ""Tint"", ""component"": ""Image"" } ] } } ] },
				{ ""name"": ""Voice"", ""components"": [ { ""type"": ""AudioSource"" }, { ""type"": ""RalmeroAudioSourceDynamic"", ""fields"": {
					""nextChangerAry"": [], ""AfterAnimChangerAry"": [], ""audioSource"": { ""ref"": ""Voice"", ""component"": ""AudioSource"" } } } ] } ] }"));
			var tintPrefab = prefab.transform.Find("Tint").GetComponent<TwitchyImageColorDynamic>();
			tintPrefab.AnimCurves.Add(AnimationCurve.Linear(0f, 0f, 1f, 1f));
			tintPrefab.AnimCurves.Add(AnimationCurve.Linear(0f, 0f, 1f, 1f));
			var kit = Object.Instantiate(prefab);
			PlayerLoop.Frame();

			// The scale pulses between 1 and 2 until it is put back to rest.
			var pulse = kit.transform.Find("Pulse");
			pulse.GetComponent<TwitchyInstantScaleAnimation>().RequestedStateIndex = 1;
			float biggest = 0f;
			PlayerLoop.RunUntil(() => { biggest = Mathf.Max(biggest, pulse.localScale.x); return Time.time > 0.8f; });
			// targetRatioIncrease 1 on a scale of 1 peaks at 2.
			Assert.InRange(biggest, 1.95f, 2.01f);
			Assert.True(pulse.localScale.x < biggest, "it scales back after the peak");
			// Putting the pulse back to state 0 (Rest) stops it, and the scale then holds.
			pulse.GetComponent<TwitchyInstantScaleAnimation>().CurrentStateIndex = 0;
			float restScale = pulse.localScale.x;
			PlayerLoop.RunSeconds(1f);
			Assert.Equal(restScale, pulse.localScale.x);

			// The swing goes up by its delta and back, until its state is None.
			var swing = kit.transform.Find("Swing");
			swing.GetComponent<TwitchyInstantSwingAnimation>().CurrentStateIndex = 1;
			float highest = 0f;
			// Time.time has already advanced in earlier steps, so the swing is timed from here.
			float start = Time.time;
			PlayerLoop.RunUntil(() => { highest = Mathf.Max(highest, swing.position.y); return Time.time - start > 0.9f; });
			// targetDelta has y 10, so the peak is 10. By 0.9 s it is back in the lower half.
			Assert.InRange(highest, 9.9f, 10.01f);
			Assert.InRange(swing.position.y, 0f, 5f);
			swing.GetComponent<TwitchyInstantSwingAnimation>().CurrentStateIndex = 0;
			float swingRest = swing.position.y;
			PlayerLoop.RunSeconds(1f);
			Assert.Equal(swingRest, swing.position.y);

			// The image turns from white to red over half a second; stopped half way, it stays there.
			var tint = kit.transform.Find("Tint");
			var image = tint.GetComponent<Image>();
			var colour = tint.GetComponent<TwitchyImageColorDynamic>();
			colour.RequestedStateIndex = 1;
			PlayerLoop.RunSeconds(0.25f);
			colour.AcceptStopAllAnimation();
			float green = image.color.g;
			// White to red changes only green and blue, so a quarter second into a half-second
			// change leaves green near 0.5.
			Assert.InRange(green, 0.2f, 0.8f);
			PlayerLoop.RunSeconds(1f);
			Assert.Equal(green, image.color.g);
			// A new request runs on from the stopped colour to full red.
			colour.RequestedStateIndex = 1;
			PlayerLoop.RunSeconds(1f);
			Assert.Equal(Color.red, image.color);

			// The Ralmero twin runs through the same state machine: each state plays its clip.
			var voice = kit.transform.Find("Voice");
			var sound = voice.GetComponent<RalmeroAudioSourceDynamic>();
			AudioClip rest = new AudioClip("rest", 1f), enter = new AudioClip("enter", 1f);
			sound.StateAudioClip.Add(rest);
			sound.StateAudioClip.Add(enter);
			sound.RequestedStateIndex = 1;
			PlayerLoop.Frame();
			Assert.Same(enter, voice.GetComponent<AudioSource>().clip);
			Assert.True(voice.GetComponent<AudioSource>().isPlaying);
			sound.CurrentStateIndex = 0;
			// Setting CurrentStateIndex swaps the clip without waiting for a frame.
			Assert.Same(rest, voice.GetComponent<AudioSource>().clip);
		}
	}

	public class KitCurveTests : EngineTest
	{
		[Fact]
		public void BezierSplineAndCurveGivePointsAndDirectionsAlongThemselves()
		{
			var spline = new GameObject("Spline").AddComponent<TwitchyBezierSpline>();
			spline.transform.position = new Vector3(0f, 10f, 0f);
			spline.Reset();
			spline.AddCurve();
			Assert.Equal(2, spline.CurveNum);
			// The expected points include the transform's offset (0, 10, 0), so they come back in
			// world space.
			Assert.Equal(new Vector3(1f, 10f, 0f), spline.GetPoint(0f));
			Assert.Equal(new Vector3(7f, 10f, 0f), spline.GetPoint(1f));
			Assert.Equal(new Vector3(4f, 10f, 0f), spline.GetPoint(0.5f));
			Assert.Equal(Vector3.right, spline.GetDirection(0.25f));

			var curve = new GameObject("Curve").AddComponent<TwitchyBezierCurve>();
			curve.points = new[] { Vector3.zero, new Vector3(0f, 1f, 0f), new Vector3(1f, 1f, 0f), new Vector3(1f, 0f, 0f) };
			// For a cubic Bezier at t = 0.5 the weights are 1/8, 3/8, 3/8, 1/8. That gives x = 3/8
			// + 1/8 = 0.5 and y = 3/8 + 3/8 = 0.75.
			Assert.Equal(new Vector3(0.5f, 0.75f, 0f), curve.GetPoint(0.5f));
			Assert.Equal(Vector3.up, curve.GetDirection(0f));
			// The derivative at 0.5 is proportional to (P1−P0) + 2(P2−P1) + (P3−P2) = up + 2·right
			// + down, which is pure right. At the ends the direction is P1−P0 (up) and P3−P2
			// (down).
			Assert.Equal(Vector3.right, curve.GetDirection(0.5f));
			Assert.Equal(Vector3.down, curve.GetDirection(1f));
		}
	}

	public class KitTouchTests : EngineTest
	{
		static GameObject Make(string json) { return Object.Instantiate(Prefab.Read(JObject.Parse(json))); }

		/// <summary>
		/// The same vector is given as both delta and position.
		/// </summary>
		static PointerEventData Pointer(float x, float y) { return new PointerEventData(null) { delta = new Vector2(x, y), position = new Vector2(x, y) }; }

		[Fact]
		public void SlidersAndTouchWidgetsTurnPointerDragsIntoValues()
		{
			// UIAnalogControl: the drags on its panel add up to a move of (drag / valueToTrigger) the other way.
			var analog = Make(@"{ ""name"": ""Analog"", ""components"": [ { ""type"": ""UIAnalogControl"", ""fields"": { ""dragPanel"": { ""ref"": ""Pad"" }, ""valueToTrigger"": 50 } } ],
				""children"": [ { ""name"": ""Pad"" } ] }").GetComponent<UIAnalogControl>();
			var moves = new List<Vector2>();
			Vector2 moveEnd = Vector2.zero;
			analog.AddMoveListener(moves.Add);
			analog.AddMoveEndListener(v => moveEnd = v);
			var pad = analog.transform.Find("Pad").GetComponent<DragDropEventListener>();
			pad.OnDrag(Pointer(-30f, 10f));
			pad.OnDrag(Pointer(-45f, 0f));
			pad.OnEndDrag(Pointer(0f, 0f));
			Assert.Equal(new[] { new Vector2(-30f, 10f), new Vector2(-45f, 0f) }, moves);
			// The drags add up to (−75, 10). Divided by valueToTrigger 50 that is (−1.5, 0.2), and
			// the end move reports it negated.
			Assert.Equal(new Vector2(1.5f, -0.2f), moveEnd);

			// TwitchySlider: the slider's own range [0.2, 0.6] reads as 0..1, and it is kept inside it.
			var slider = Make(@"{ ""name"": ""Volume"", ""components"": [ { ""type"": ""TwitchySlider"", ""fields"": { ""slidersLowerBound"": 0.2, ""slidersUpperBound"": 0.6,
				""slider"": { ""ref"": ""Bar"", ""component"": ""Slider"" } } } ], ""children"": [ { ""name"": ""Bar"", ""rect"": true, ""components"": [ { ""type"": ""Slider"" } ] } ] }")
				.GetComponent<TwitchySlider>();
			float sliderValue = -1f;
			slider.OnValueChange = v => sliderValue = v;
			slider.Slider.value = 0.4f;
			// The range [0.2, 0.6] maps to 0..1, so 0.4 reads as (0.4 − 0.2) / 0.4 = 0.5. A value
			// of 0.9 is put back to the upper bound 0.6 and reads as 1.
			Assert.Equal(0.5f, sliderValue, 3);
			slider.Slider.value = 0.9f;
			Assert.Equal(1f, sliderValue, 3);
			Assert.Equal(0.6f, slider.Slider.value, 3);

			// TwitchyCircularSlider: a point on the ring gives its angle from the top, clockwise, as 0..1.
			var circular = Make(@"{ ""name"": ""Dial"", ""rect"": true, ""transform"": { ""sizeDelta"": [200, 200] },
				""components"": [ { ""type"": ""TwitchyCircularSlider"", ""fields"": { ""circleSquare"": { ""ref"": """", ""component"": ""RectTransform"" },
				""internalCircleSquare"": { ""ref"": ""Hole"", ""component"": ""RectTransform"" } } } ],
				""children"": [ { ""name"": ""Hole"", ""rect"": true, ""transform"": { ""sizeDelta"": [100, 100] } } ] }").GetComponent<TwitchyCircularSlider>();
			bool within;
			float angle;
			// The ring lies between the hole's half-size 50 and the dial's half-size 100. (75, 0)
			// is on the ring to the right, a quarter turn clockwise from the top, so 0.25. (−75,
			// 0) is three quarters, and (0, 20) is inside the hole.
			circular.CalculateValue(new Vector2(75f, 0f), out within, out angle);
			Assert.True(within);
			Assert.Equal(0.25f, angle, 3);
			circular.CalculateValue(new Vector2(-75f, 0f), out within, out angle);
			Assert.Equal(0.75f, angle, 3);
			circular.CalculateValue(new Vector2(0f, 20f), out within, out angle);
			Assert.False(within);

			// TwitchyTouchPlane: drags on its areas come out as drags; a short press in place is a tap.
			var plane = Make(@"{ ""name"": ""Plane"", ""components"": [ { ""type"": ""TwitchyTouchPlane"", ""fields"": { ""isNormalizeDragVector"": false,
				""touchAreas"": [ { ""ref"": ""Area"" } ] } } ], ""children"": [ { ""name"": ""Area"" } ] }").GetComponent<TwitchyTouchPlane>();
			var area = plane.transform.Find("Area");
			Vector2 dragged = Vector2.zero;
			int taps = 0;
			plane.onDrag = (e, v) => dragged += v;
			plane.onTapped = e => taps++;
			area.GetComponent<DragDropEventListener>().OnDrag(Pointer(12f, 5f));
			Assert.Equal(new Vector2(12f, 5f), dragged);
			var press = area.GetComponent<PointerEventListener>();
			press.OnPointerDown(Pointer(100f, 100f));
			PlayerLoop.RunSeconds(0.2f);
			// A press that moves 1 pixel over 0.2 s counts as a tap. A press held for 2 s does
			// not.
			press.OnPointerUp(Pointer(101f, 100f));
			Assert.Equal(1, taps);
			press.OnPointerDown(Pointer(100f, 100f));
			PlayerLoop.RunSeconds(2f);
			press.OnPointerUp(Pointer(100f, 100f));
			Assert.Equal(1, taps);
		}
	}

	public class KitListScrollerTests : EngineTest
	{
		[Fact]
		public void ListScrollersScrollSnapAndFocusAndRaiseTheirEventsWhenDragged()
		{
			// The example scene that ships with the ListScroller: three lists and the ExampleListScrollerCaller that fills them.
			var example = Object.Instantiate(Resources.Load<GameObject>("ListScrollerExample"));
			PlayerLoop.Frame(); // ExampleListScrollerCaller.Start creates the three lists

			var vertical = example.transform.Find("Vertical").GetComponent<ListScroller>();
			Assert.Equal(3, vertical.GetButtons().Count);
			Assert.Equal(0, vertical.CurrentFocusButtonIndex);
			Assert.Equal(0f, vertical.GetButton(0).transform.position.y, 3);
			var focused = new List<int>();
			var highlighted = new List<int>();
			vertical.onButtonFocused += focused.Add;
			vertical.onButtonHighlighted += highlighted.Add;

			// Drag the list up by 60 over three frames, then let go: it snaps to the nearest button, button 1.
			var drag = example.transform.Find("Vertical").GetComponent<DragDropEventListener>();
			for (int i = 0; i < 3; i++)
			{
				drag.OnDrag(new PointerEventData(null) { delta = new Vector2(0f, 20f) });
				PlayerLoop.Frame();
			}
			// Three drags of 20 move the list up by 60. Button 1 then stands at −40, which shows
			// the buttons are 100 apart.
			Assert.Equal(60f, vertical.GetButton(0).transform.position.y, 3);
			Assert.Equal(-40f, vertical.GetButton(1).transform.position.y, 3);
			drag.OnEndDrag(new PointerEventData(null) { delta = Vector2.zero });
			// Button 1 at −40 is nearer to 0 than button 0 at 60, so letting go snaps to button 1.
			// Button 0 ends at 100.
			PlayerLoop.RunSeconds(1f);
			Assert.Equal(new[] { 1 }, focused);
			Assert.Equal(new[] { 1 }, highlighted);
			Assert.Equal(1, vertical.CurrentFocusButtonIndex);
			Assert.Equal(0f, vertical.GetButton(1).transform.position.y, 3);
			Assert.Equal(100f, vertical.GetButton(0).transform.position.y, 3);
			Assert.Equal(1f, vertical.GetButton(1).CurrentVisibilityRatio, 3); // in the middle of the visibility area
			Assert.Equal(0f, vertical.GetButton(0).CurrentVisibilityRatio, 3); // at its top edge

			// The WDListScroller scrolls sideways to a button it is asked to focus.
			var horizontal = example.transform.Find("Horizontal").GetComponent<WDListScroller>();
			var sideFocused = new List<int>();
			horizontal.onButtonFocused += sideFocused.Add;
			horizontal.AcceptFocusButton(2);
			PlayerLoop.RunSeconds(0.1f);
			// No focus event fires while the list is still moving; it is raised once, on arrival.
			Assert.Empty(sideFocused);
			PlayerLoop.RunSeconds(1f);
			Assert.Equal(new[] { 2 }, sideFocused);
			Assert.Equal(2, horizontal.CurrentFocusButtonIndex);
			Assert.Equal(0f, horizontal.GetButton(2).transform.position.x, 3);
			// Clones stay active alongside the buttons after the scroll.
			Assert.All(horizontal.GetButtonsAndClones(), b => Assert.True(b.gameObject.activeSelf));

			// A list that does not loop stops at its ends.
			var shortList = example.transform.Find("Short").GetComponent<ListScroller>();
			shortList.AcceptFocusNextButton(false);
			PlayerLoop.RunSeconds(1f);
			int end = shortList.CurrentFocusButtonIndex;
			shortList.AcceptFocusNextButton(false);
			PlayerLoop.RunSeconds(1f);
			Assert.Equal(end, shortList.CurrentFocusButtonIndex);
		}
	}

	public class KitScrollerTests : EngineTest
	{
		/// <summary>
		/// The tolerance of 1e-3 allows for float drift in eased movement.
		/// </summary>
		static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual); }

		[Fact]
		public void TwitchyScrollerMakesItsItemsAndScrollsToTheRequestedOne()
		{
			var scroller = Object.Instantiate(Prefab.Read(JObject.Parse(@"{ ""name"": ""Cells"", ""components"": [ { ""type"": ""TwitchyScroller"", ""fields"": {
				""focusTime"": 0.3, ""positions"": [ { ""ref"": ""P0"" }, { ""ref"": ""P1"" } ] } } ],
				""children"": [ { ""name"": ""P0"", ""transform"": { ""position"": [0, 0, 0] } }, { ""name"": ""P1"", ""transform"": { ""position"": [100, 0, 0] } } ] }")))
				.GetComponent<TwitchyScroller>();
			scroller.SetItemsCount(3);
			scroller.AcceptSet();
			Assert.Equal(3, scroller.Items.Count);
			// P0 and P1 are 100 apart, so the third item continues the step at 200.
			Assert.Equal(new Vector3(200f, 0f, 0f), scroller.Items[2].transform.localPosition);
			Assert.False(scroller.transform.Find("P0").gameObject.activeSelf);

			var moved = Vector3.zero;
			int calls = 0;
			scroller.onItemMove = v => moved += v;
			scroller.SetRequestedFocusButtonIndex(2, () => calls++);
			Assert.Equal(2, scroller.RequestedFocusButtonIndex);
			// focusTime is 0.3, so the callback has not fired at 0.1 s and has fired once by 0.6
			// s.
			PlayerLoop.RunSeconds(0.1f);
			Assert.Equal(0, calls);
			PlayerLoop.RunSeconds(0.5f);
			Assert.Equal(1, calls);
			Assert.Equal(2, scroller.CurrentFocusButtonIndex);
			Near(Vector3.zero, scroller.Items[2].transform.localPosition);
			// Bringing item 2 from 200 to 0 reports −200 in total through onItemMove.
			Near(new Vector3(-200f, 0f, 0f), moved);

			scroller.AcceptMoveItemsInLocalSpace(new Vector3(130f, 0f, 0f));
			// After the move the items stand at 130, 30 and −70, so item 1 is the closest to 0.
			Assert.Equal(1, scroller.GetClosestItemIdx());
			// The move is held so item 0 stops at 0 rather than going on to 500.
			scroller.AcceptMoveItemsInLocalSpace(new Vector3(500f, 0f, 0f)); // no further than the first item
			Near(Vector3.zero, scroller.Items[0].transform.localPosition);
		}
	}

	public class KitLocalizationTests : EngineTest
	{
		public override void Dispose() { PlayerPrefs.DeleteKey("Language"); base.Dispose(); } // the language chosen here is not the next test's

		[Fact]
		public void LanguageChangeRelocalizesTheTextsAndImagesThatHoldKeys()
		{
			PlayerPrefs.SetString("Language", "EN");
			var localization = new GameObject("Localization");
			localization.AddComponent<TwitchyLocalizeBase>(); // reads Resources Localization/languages and the language's CSV
			localization.AddComponent<DynamicLocalizer>();
			var page = Object.Instantiate(Prefab.Read(JObject.Parse(@"{ ""name"": ""Page"", ""children"": [
				{ ""name"": ""Label"", ""rect"": true, ""components"": [ { ""type"": ""Text"" }, { ""type"": ""UITextLocalizer"", ""fields"": { ""key"": ""ok"", ""handelLanguageChange"": true } } ] },
				{ ""name"": ""Flag"", ""rect"": true, ""components"": [ { ""type"": ""Image"" }, { ""type"": ""UIImageLocalizer"", ""fields"": { ""handelLanguageChange"": true,
					""sprites"": [ { ""sprite"": ""flag_en"" }, { ""sprite"": ""flag_zh"" } ] } } ] } ] }")));
			PlayerLoop.Frame();
			var label = page.transform.Find("Label").GetComponent<Text>();
			var flag = page.transform.Find("Flag").GetComponent<Image>();
			// The order follows the languages list that TwitchyLocalizeBase reads.
			Assert.Equal(new[] { "EN", "ZH-HK" }, DynamicLocalizer.KnownLanguages);
			Assert.Equal("OK", label.text);
			Assert.Equal("flag_en", flag.sprite.name);
			Assert.Equal("Yes", "YES".Localize());

			DynamicLocalizer.Language = "ZH-HK";
			Assert.Equal("確定", label.text);
			Assert.Equal("flag_zh", flag.sprite.name);
			Assert.Equal("是", "YES".Get());
			Assert.Equal("取消!", DynamicLocalizer.Get("CANCEL|!")); // keys and plain text joined by |
			// The change is stored in PlayerPrefs, which is why Dispose deletes the key.
			Assert.Equal("ZH-HK", PlayerPrefs.GetString("Language"));

			// An unknown key: the dynamic localizer gives the key back, the table gives nothing.
			Assert.Equal("NO_SUCH_KEY", DynamicLocalizer.Get("no_such_key"));
			Assert.Equal(string.Empty, TwitchyLocalizeBase.Get("no_such_key"));
			DynamicLocalizer.Language = "FR"; // not a known language: the default one
			// After the attempt the language reads ZH-HK, the one set before it.
			Assert.Equal("ZH-HK", DynamicLocalizer.Language);
		}
	}

	public class KitColourPickerTests : EngineTest
	{
		/// <summary>
		/// Only r, g and b are compared, so alpha is ignored.
		/// </summary>
		static void Near(Color expected, Color actual) { Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) < 1e-3f, expected + " != " + actual); }

		[Fact]
		public void ColourPickersTurnAPickIntoItsHsbColourAndBack()
		{
			// The pickers sit on the UI root's front canvas, whose camera turns the pointer into a point on the pane.
			GameManager.InstantiateGameManager();
			Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainUI"));
			PlayerLoop.RunFrames(2);
			var canvas = MainUIController.Instance.FrontUICanvas;
			var picker = Object.Instantiate(Prefab.Read(JObject.Parse(@"{ ""name"": ""Picker"", ""rect"": true, ""components"": [ { ""type"": ""ColorPicker"", ""fields"": {
					""huePicker"": { ""ref"": ""Hue"", ""component"": ""Slider"" }, ""colorDisplay"": { ""ref"": ""Swatch"", ""component"": ""Image"" },
					""saturationBrightnessPicker"": { ""ref"": ""Pane"", ""component"": ""ColorSaturationBrightnessPickerUUI"" } } } ],
				""children"": [ { ""name"": ""Hue"", ""rect"": true, ""components"": [ { ""type"": ""Slider"" } ] }, { ""name"": ""Swatch"", ""rect"": true, ""components"": [ { ""type"": ""Image"" } ] },
					{ ""name"": ""Pane"", ""rect"": true, ""transform"": { ""sizeDelta"": [200, 200] }, ""components"": [ { ""type"": ""Image"" },
						{ ""type"": ""RatioSensor2D"", ""fields"": { ""rectTransform"": { ""ref"": ""Pane"", ""component"": ""RectTransform"" } } },
						{ ""type"": ""ColorSaturationBrightnessPickerUUI"", ""fields"": { ""saturationBrightnessDisplay"": { ""ref"": ""Pane"", ""component"": ""Image"" },
							""pointer"": { ""ref"": ""Pane/Pointer"", ""component"": ""ColorPicker_Pointer"" }, ""ratioSensor2D"": { ""ref"": ""Pane"", ""component"": ""RatioSensor2D"" },
							""rectTransform"": { ""ref"": ""Pane"", ""component"": ""RectTransform"" } } } ],
						""children"": [ { ""name"": ""Pointer"", ""rect"": true, ""components"": [ { ""type"": ""ColorPicker_Pointer"", ""fields"": {
							""rectTransform"": { ""ref"": ""Pane/Pointer"", ""component"": ""RectTransform"" } } } ] } ] } ] }")), canvas.transform, false).GetComponent<ColorPicker>();
			picker.transform.localPosition = new Vector3(0f, 0f, 10f); // in front of the canvas camera
			var picked = new List<Color>();
			picker.onColorPicked = picked.Add;

			// ColorPicker with ColorSaturationBrightnessPickerUUI: the hue slider, then a tap on the pane at 3/4 across and half way up.
			picker.transform.Find("Hue").GetComponent<Slider>().value = 0.5f;
			var pane = (RectTransform)picker.transform.Find("Pane");
			// The click event carries no position, so the pane reads the pointer from
			// Input.mousePosition. The point sits 50 right of the centre of a 200-wide pane, which
			// is 150 of 200, or 3/4 across.
			Input.mousePosition = canvas.worldCamera.WorldToScreenPoint(pane.TransformPoint(new Vector3(50f, 0f, 0f)));
			pane.GetComponent<PointerEventListener>().OnPointerClick(new PointerEventData(null));
			// The tap is 3/4 across and half way up, so saturation is 0.75 and brightness 0.5. At
			// hue 0.5 (cyan) the largest channel equals brightness, 0.5, and the smallest is 0.5 ×
			// (1 − 0.75) = 0.125, giving (0.125, 0.5, 0.5).
			Near(new Color(0.125f, 0.5f, 0.5f), picked[picked.Count - 1]); // hue 0.5, saturation 0.75, brightness 0.5
			Near(picked[picked.Count - 1], picker.transform.Find("Swatch").GetComponent<Image>().color);

			// ...and back: a colour sets the hue slider and moves the pane's pointer to its saturation and brightness.
			picker.SetColor(new Color(1f, 0.5f, 0f));
			// Orange (1, 0.5, 0) has a hue of 30 of 360 degrees, which is 1/12. Full saturation
			// and brightness put the pointer at the pane's full 200 × 200.
			Assert.Equal(1f / 12f, picker.transform.Find("Hue").GetComponent<Slider>().value, 3);
			Assert.Equal(new Vector2(200f, 200f), ((RectTransform)pane.Find("Pointer")).anchoredPosition);
			Near(new Color(1f, 0.5f, 0f), picked[picked.Count - 1]);

			// TwitchyColorPicker in slider mode: a starting colour sets its three sliders; moving one picks a colour and recolours the others' gradients.
			var sliders = Object.Instantiate(Prefab.Read(JObject.Parse(@"{ ""name"": ""Sliders"", ""rect"": true, ""components"": [ { ""type"": ""TwitchyColorPicker"", ""fields"": {
					""sliderMode"": true, ""useGradient"": true, ""colorSlider"": { ""ref"": ""Hue"", ""component"": ""Slider"" },
					""intensitySlider"": { ""ref"": ""Saturation"", ""component"": ""Slider"" }, ""intensityGradient"": { ""ref"": ""Saturation"", ""component"": ""UIGradient"" },
					""brightnessSlider"": { ""ref"": ""Brightness"", ""component"": ""Slider"" }, ""brightnessGradient"": { ""ref"": ""Brightness"", ""component"": ""UIGradient"" } } } ],
				""children"": [ { ""name"": ""Hue"", ""rect"": true, ""components"": [ { ""type"": ""Slider"" } ] },
					{ ""name"": ""Saturation"", ""rect"": true, ""components"": [ { ""type"": ""Slider"" }, { ""type"": ""UIGradient"" } ] },
					{ ""name"": ""Brightness"", ""rect"": true, ""components"": [ { ""type"": ""Slider"" }, { ""type"": ""UIGradient"" } ] } ] }")), canvas.transform, false)
				.GetComponent<TwitchyColorPicker>();
			var slided = new List<Color>();
			sliders.OnColorPicked = slided.Add;
			sliders.SetStartingColor(Color.blue);
			// Blue is hue 240 of 360 degrees, which is 2/3.
			Assert.Equal(2f / 3f, sliders.transform.Find("Hue").GetComponent<Slider>().value, 3);
			Assert.Equal(1f, sliders.transform.Find("Saturation").GetComponent<Slider>().value, 3);
			Assert.Equal(1f, sliders.transform.Find("Brightness").GetComponent<Slider>().value, 3);
			Near(Color.blue, slided[slided.Count - 1]);
			sliders.transform.Find("Brightness").GetComponent<Slider>().value = 0.5f;
			Near(new Color(0f, 0f, 0.5f), slided[slided.Count - 1]);
			var saturationGradient = sliders.transform.Find("Saturation").GetComponent<UIGradient>();
			// With brightness at 0.5 the gradient runs from grey (no saturation) to (0, 0, 0.5)
			// (full saturation).
			Near(new Color(0.5f, 0.5f, 0.5f), saturationGradient.Color1); // no saturation at this brightness
			Near(new Color(0f, 0f, 0.5f), saturationGradient.Color2);
		}
	}
}

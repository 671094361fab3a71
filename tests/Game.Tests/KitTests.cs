// Jobs of the Twitchy UI and animation kit (#4), through the kit's own code on the player loop.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Twitchy;
using Twitchy.Animation;
using Twitchy.Utility;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class KitAnimationTests : EngineTest
	{
		// A TwitchyTransformDynamic with a rest state 0 and a state 1 that moves its object to (0, 100, 0) over 0.5 s.
		static string Mover(string name)
		{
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
			var prefab = Prefab.Read(JObject.Parse(@"{ ""name"": ""Panel"", ""components"": [ { ""type"": ""TwitchyAnimationController"", ""fields"": {
				""nextChangerAry"": [], ""AfterAnimChangerAry"": [], ""accumulativeLayerSizes"": [0, 2, 3],
				""animations"": [ { ""ref"": ""A"", ""component"": ""TwitchyTransformDynamic"" }, { ""ref"": ""B"", ""component"": ""TwitchyTransformDynamic"" },
					{ ""ref"": ""C"", ""component"": ""TwitchyTransformDynamic"" } ] } } ],
				""children"": [ " + Mover("A") + ", " + Mover("B") + ", " + Mover("C") + " ] }"));
			foreach (var dynamic in prefab.GetComponentsInChildren<TwitchyTransformDynamic>(true))
				for (int i = 0; i < 2; i++) dynamic.AnimCurves.Add(AnimationCurve.Linear(0f, 0f, 1f, 1f));
			var panel = Object.Instantiate(prefab);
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
			Assert.InRange(a.localPosition.y, 10f, 90f);
			Assert.True(c.localPosition.y < a.localPosition.y, "the second layer starts after the first");

			PlayerLoop.RunSeconds(1f);
			Assert.Equal(1, calls);
			Assert.Equal(new Vector3(0f, 100f, 0f), cAtCallback);
			Assert.Equal(new Vector3(2f, 2f, 2f), a.localScale);
			Assert.InRange(a.localEulerAngles.z, 89.9f, 90.1f);
			Assert.Equal(1, controller.CurrentStateIndex);
			Assert.All(controller.Animations, anim => Assert.Equal(1, anim.CurrentStateIndex));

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
			dynamic.CurrentStateIndex = 0;
			Assert.Equal(0f, a.localPosition.y);
			dynamic.RequestedStateIndex = 1;
			PlayerLoop.RunSeconds(1f);
			Assert.Equal(100f, a.localPosition.y);
		}

		[Fact]
		public void Simple360RotationTurnsUntilStopped()
		{
			var go = Prefab.Read(JObject.Parse(@"{ ""name"": ""Wheel"", ""components"": [ { ""type"": ""TwitchySimple360Rotation"",
				""fields"": { ""speed"": 90, ""isYRot"": false, ""isZRot"": true, ""items"": [ { ""ref"": """" } ] } } ] }"));
			var wheel = Object.Instantiate(go);
			var rotation = wheel.GetComponent<TwitchySimple360Rotation>();
			rotation.StartAnimation();
			PlayerLoop.RunSeconds(0.5f);
			float z = wheel.transform.localEulerAngles.z;
			Assert.InRange(z, 40f, 50f);
			rotation.StopAnimation();
			PlayerLoop.RunSeconds(0.5f);
			Assert.Equal(z, wheel.transform.localEulerAngles.z);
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
			Assert.Equal(new Vector3(1f, 10f, 0f), spline.GetPoint(0f));
			Assert.Equal(new Vector3(7f, 10f, 0f), spline.GetPoint(1f));
			Assert.Equal(new Vector3(4f, 10f, 0f), spline.GetPoint(0.5f));
			Assert.Equal(Vector3.right, spline.GetDirection(0.25f));

			var curve = new GameObject("Curve").AddComponent<TwitchyBezierCurve>();
			curve.points = new[] { Vector3.zero, new Vector3(0f, 1f, 0f), new Vector3(1f, 1f, 0f), new Vector3(1f, 0f, 0f) };
			Assert.Equal(new Vector3(0.5f, 0.75f, 0f), curve.GetPoint(0.5f));
			Assert.Equal(Vector3.up, curve.GetDirection(0f));
			Assert.Equal(Vector3.right, curve.GetDirection(0.5f));
			Assert.Equal(Vector3.down, curve.GetDirection(1f));
		}
	}
}

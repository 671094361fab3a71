using System.Collections.Generic;
using Twitchy.Iterators;
using Twitchy.Math;
using Twitchy.TimeCollection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TimerTests : EngineTest
	{
		[Fact]
		public void TimerCallsBackEachIntervalUntilStopped()
		{
			var timer = new GameObject("Timer").AddComponent<Timer>();
			var calls = new List<float>();
			timer.AcceptStartRun(0.5f, go => { Assert.Same(timer.gameObject, go); calls.Add(Time.time); });
			// Calls fall due at 0.5, 1.0, 1.5 and 2.0 s, so 2.2 s gives four and ends before the
			// fifth at 2.5 s.
			PlayerLoop.RunSeconds(2.2f);
			Assert.Equal(4, calls.Count);
			// The gap is one 0.5 s interval; the range leaves room for the frame steps the loop
			// runs in.
			Assert.InRange(calls[1] - calls[0], 0.48f, 0.53f);
			timer.AcceptToStop();
			// Another second would hold two more calls if the timer still ran, so an unchanged
			// count shows it stopped.
			PlayerLoop.RunSeconds(1f);
			Assert.Equal(4, calls.Count);
		}

		[Fact]
		public void TimeTicketRunsAsACoroutineOfItsOwner()
		{
			var owner = new GameObject("Owner").AddComponent<Timer>();
			int calls = 0;
			TimeTicket ticket = null;
			// The ticket is declared before the lambda so the lambda can capture it. It is
			// assigned before any call, so Assert.Same sees the ticket itself.
			ticket = new TimeTicket(1f, o => { Assert.Same(ticket, o); calls++; });
			owner.StartCoroutine(ticket.Running());
			// At a 1 s interval, 3.5 s holds calls at 1, 2 and 3 s.
			PlayerLoop.RunSeconds(3.5f);
			Assert.Equal(3, calls);
			// Deactivating the owner's GameObject stops the coroutines it runs, the ticket's
			// included.
			owner.gameObject.SetActive(false);
			PlayerLoop.RunSeconds(2f);
			Assert.Equal(3, calls);
		}
	}

	public class CollectionTests
	{
		[Fact]
		public void List2dfierKeepsLayersApart()
		{
			var layers = new TwitchyList2dfier<string>();
			layers.LayerNum = 2;
			layers.AcceptLayerAddCell(0, "a0");
			layers.AcceptLayerAddCell(1, "b0");
			layers.AcceptLayerAddCell(0, "a1");
			layers.AcceptLayerAddCell(1, "b1");
			Assert.Equal(2, layers.LayerNum);
			// Datas holds the layers one after another, each in the order its cells were added,
			// not in the order of the calls.
			Assert.Equal(new[] { "a0", "a1", "b0", "b1" }, layers.Datas);
			Assert.Equal("b1", layers[1, 1]);
			// A cell past a layer's end, or a layer past LayerNum, reads as null rather than
			// throwing.
			Assert.Null(layers[1, 2]);
			Assert.Null(layers[5, 0]);
			// Cuts layer 0 to one cell, dropping "a1"; layer 1 keeps both of its cells.
			layers.AcceptSetCellNum(0, 1);
			Assert.Equal(new[] { "a0", "b0", "b1" }, layers.Datas);
			Assert.Equal(2, layers.GetCellNum(1));
			// Clears everything: no layers and no cells are left.
			layers.AcceptRemoveAllAnims();
			Assert.Equal(0, layers.LayerNum);
			Assert.Empty(layers.Datas);
		}

		[Fact]
		public void BiDictionaryLooksUpBothWays()
		{
			var dict = new TwitchyBiDictionary<string, int>();
			dict.Add("one", 1);
			dict.Add("two", 2);
			// GetToValue looks a key up by its value and GetFromValue looks a value up by its key.
			// An unknown value gives null, as the next lines show.
			Assert.Equal("two", dict.GetToValue(2));
			Assert.Equal(1, dict.GetFromValue("one"));
			Assert.Null(dict.GetToValue(3));
			Assert.True(dict.ContainFromValue(2));
			Assert.False(dict.ContainToValue("three"));
		}

		[Fact]
		public void IteratorFunctionsFindDifferencesAndIndexRows()
		{
			var before = new Dictionary<string, object> { { "a", 1 }, { "b", "x" }, { "c", null } };
			var after = new Dictionary<string, object> { { "a", 1 }, { "b", "y" }, { "c", 2 } };
			// Only keys whose values differ are returned, in key order. A null turned into 2
			// counts as a difference, and the equal "a" is left out.
			Assert.Equal(new[] { "b", "c" }, IteratorGeneral.DictFindValueDiff(before, after));

			var rows = new List<object> { new Dictionary<string, object> { { "id", "P1" } }, new Dictionary<string, object> { { "id", "P2" } } };
			var byId = IteratorGeneral.ConvertDatasObjsToDict(rows, "id");
			// The index holds the row objects themselves, not copies.
			Assert.Same(rows[1], byId["P2"]);

			var list = new List<int> { 1, 2, 3 };
			// Lengthening pads the list with the fill value. Shortening cuts items from the tail.
			IteratorGeneral.SetListLength(list, 5, 9);
			Assert.Equal(new[] { 1, 2, 3, 9, 9 }, list);
			IteratorGeneral.SetListLength(list, 2);
			Assert.Equal(new[] { 1, 2 }, list);
		}

		[Fact]
		public void PseudoDictionaryRoundTripsThroughItsLists()
		{
			var dict = new TwitchyPseudoSerializableDictionary<string, int>();
			dict.Add("k", 3);
			dict.OnBeforeSerialize();
			// With the dictionary emptied, the value can only come back from the lists that
			// OnBeforeSerialize filled.
			dict.pseudoDict.Clear();
			dict.OnAfterDeserialize();
			Assert.Equal(3, dict["k"]);
		}
	}

	public class MathTests : EngineTest
	{
		[Fact]
		public void BezierCurveRunsFromFirstToLastPoint()
		{
			Vector3 p0 = Vector3.zero, p1 = new Vector3(0, 1, 0), p2 = new Vector3(1, 1, 0), p3 = new Vector3(1, 0, 0);
			// t below 0 is clamped to 0, so the curve starts at p0.
			Assert.Equal(p0, BezierCurve.GetPoint(p0, p1, p2, p3, -1f));
			Assert.Equal(p3, BezierCurve.GetPoint(p0, p1, p2, p3, 1f));
			// At t = 0.5 the weights are 1/8, 3/8, 3/8 and 1/8. That gives x = 3/8 + 1/8 = 0.5 and
			// y = 3/8 + 3/8 = 0.75.
			Assert.Equal(new Vector3(0.5f, 0.75f, 0f), BezierCurve.GetPoint(p0, p1, p2, p3, 0.5f));
			// At t = 0 the slope is 3(p1 − p0) = (0, 3, 0).
			Assert.Equal(new Vector3(0f, 3f, 0f), BezierCurve.GetFirstDerivative(p0, p1, p2, p3, 0f));
		}

		[Fact]
		public void ColorCollectionMixesAndKeepsChannels()
		{
			// A quarter of the way from black to white; alpha is 1 at both ends and stays 1.
			var mixed = ColorCollection.RatioColor(Color.black, Color.white, 0.25f);
			Assert.Equal(new Color(0.25f, 0.25f, 0.25f, 1f), mixed);
			// A -1 keeps that channel of the given colour (r 0.1, b 0.3); any other value replaces
			// it.
			var made = ColorCollection.CreateColor(new Color(0.1f, 0.2f, 0.3f, 0.4f), -1, 1f, -1, 0f);
			Assert.Equal(new Color(0.1f, 1f, 0.3f, 0f), made);
		}

		[Fact]
		public void PartsAttributeCurrentFollowsTheTorqueLoad()
		{
			var parts = new GameObject("AR").AddComponent<PartsAttributeTest>();
			parts.battery = new PartsAttributeTest.Battery { voltage = 3f, maxCurrent = 4f };
			parts.motor = new PartsAttributeTest.Motor { torque = 1f, maxTorque = 3f, currentCnsp = 1f, maxCurrentCnsp = 3f };
			// The argument maps onto the motor's current draw: 1 at a light load, 2 at a middle
			// one, 4 at a heavy one.
			Assert.Equal(1f, parts.CurrentCount(0.0005f));
			Assert.Equal(2f, parts.CurrentCount(0.002f), 3);
			Assert.Equal(4f, parts.CurrentCount(0.01f));
			Assert.Equal(12f, parts.BatteryPowerOutput(5f));
		}
	}
}

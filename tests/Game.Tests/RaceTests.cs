using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Issue #8: the race's rules, on the shipped parts and race data.
	public class RaceTests : EngineTest
	{
		static string Data(string bundle, string file) { return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "bundles", bundle, file)); }

		// The parts, race and system tables, as GameDataManager hands them to its managers.
		static PartsDataManager Parts()
		{
			var manager = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GameDataManager"));
			manager.GetComponentInChildren<SystemSettingManager>().Initialize(Data("gameData", "SystemData.json"));
			var parts = manager.GetComponentInChildren<PartsDataManager>();
			parts.Initialize(Data("gameData", "PartsData.json"), Data("gameData", "RaceData.json"), Data("gameData", "ModData.json"), Data("gameData", "CarAbility.json"));
			return parts;
		}

		// A one-lap lane of 41 points, straight along z, with the given events (by default a climb between points 10 and 20).
		static Track StraightTrack(params LaneEventData[] events)
		{
			var points = new Vector3[41];
			var rotations = new Quaternion[41];
			for (int i = 0; i < points.Length; i++) { points[i] = new Vector3(0f, 0f, i * 5f); rotations[i] = Quaternion.identity; }
			var track = new GameObject("Track").AddComponent<Track>();
			track.lanesData = new LaneData { numOfLanes = 1, startPointIndexs = new[] { 0 }, pointsPosition = points, pointsRotation = rotations,
				eventData = events.Length > 0 ? events : new[] { new LaneEventData(0, LaneEventType.Straight, 0f), new LaneEventData(10, LaneEventType.Uphill, 0.1f), new LaneEventData(20, LaneEventType.EndHill, 0f) } };
			return track;
		}

		static Dictionary<string, object> Item(string type, string id)
		{
			return new Dictionary<string, object> { { "partId", id }, { "partType", type }, { "exp", 0 }, { "locked", false }, { "itemId", id }, { "slot", new List<object>() } };
		}

		// A car as the server sends it, with the given motor, and the race's battery as RaceManager.Load adds it.
		static CarSpecs Specs(PartsDataManager parts, string motor)
		{
			var car = new Dictionary<string, object> { { "name", "car" }, { "body", Item("body", "sh_001") }, { "chassis", Item("chassis", "c_001") }, { "motor", Item("motor", motor) },
				{ "gearset", Item("gearset", "gr_001") }, { "wheel", Item("wheel", "wh_001") }, { "tire", Item("tire", "tr_001") }, { "frontstay", Item("frontstay", "stf_001") },
				{ "rearstay", Item("rearstay", "str_001") }, { "frontroller", Item("roller", "rr_001") }, { "rearroller", Item("roller", "rr_001") } };
			RaceCarData data = parts.GetRaceCarData(car);
			data.partsDict.Add(EditablePartTypeEnum.battery, new BatteryData(parts.GetPartsDict("E0001")));
			return new CarSpecs(data, parts.RaceStaticFactors);
		}

		static Mini4WD Run(PartsDataManager parts, string motor, int steps)
		{
			var car = new GameObject(motor).AddComponent<Mini4WD>();
			car.Init(Specs(parts, motor), parts.engineCurves[0], parts.RaceStaticFactors);
			car.PowerOn();
			for (int i = 0; i < steps; i++) car.DoPhysics(0.02f);
			return car;
		}

		[Fact]
		public void Mini4WDPhysicsFollowTheSpecsAndTheTrack()
		{
			var parts = Parts();
			// On a straight each car settles at its own top speed (the step's inertia term makes it alternate between two
			// values): the faster motor (m_002, 15000 rpm) beats the stronger one (m_001, 12000 rpm), and draws its
			// battery faster (1.5 against 1.2).
			Mini4WD slow = Run(parts, "m_001", 300), fast = Run(parts, "m_002", 300);
			float slowTop = slow.ResultSpeed, fastTop = fast.ResultSpeed;
			slow.DoPhysics(0.02f);
			slow.DoPhysics(0.02f);
			Assert.Equal(slowTop, slow.ResultSpeed, 2);
			Assert.True(fastTop > slowTop + 3f);
			Assert.True(fast.CurrentEnergyPercent < slow.CurrentEnergyPercent && slow.CurrentEnergyPercent < 1f);
			Assert.Equal(1f, slow.Stability);

			// A corner costs stability, the sharper the faster; a straight stops the loss.
			Mini4WD gentle = Run(parts, "m_001", 300), sharp = Run(parts, "m_001", 300);
			gentle.Corner(0.95f);
			sharp.Corner(0.8f);
			gentle.DoPhysics(0.02f);
			sharp.DoPhysics(0.02f);
			Assert.True(sharp.Stability < gentle.Stability && gentle.Stability < 1f);
			gentle.Straight();
			float held = gentle.Stability;
			gentle.DoPhysics(0.02f);
			Assert.Equal(held, gentle.Stability);

			// A jump takes the specs' jump share of the speed at once (and says so), landing a tenth more; a climb brakes by its gradient.
			float reported = -1f;
			slow.updateSpeedImmediately = speed => reported = speed;
			slow.Jump();
			Assert.Equal(slowTop * 0.5f, reported, 2);
			slow.Landing();
			Assert.Equal(slowTop * 0.45f, slow.ResultSpeed, 2);
			float before = fast.ResultSpeed;
			fast.Climb(0.2f);
			Assert.Equal(before * 0.8f, fast.ResultSpeed, 2);

			// Switched off, the car coasts down.
			fast.Straight();
			fast.PowerOff();
			for (int i = 0; i < 50; i++) fast.DoPhysics(0.02f);
			Assert.True(fast.ResultSpeed < before * 0.5f);
		}
	

		[Fact]
		public void CarStatusControllerScoresTheRunAndWritesItsDataString()
		{
			var parts = Parts();
			var car = new GameObject("CAR00").AddComponent<CarStatusController>();
			var model = UnityEngine.Object.Instantiate(Resources.Load<ModelCar>("Prefabs/Race/ModelCar"));
			car.Init(0, Specs(parts, "m_001"), parts.RaceStaticFactors, StraightTrack(), 0, model);
			// Not yet moving: not failed, not at the goal, not paused, not moving, no score, lap 1, no progress.
			Assert.Equal("0000" + "000000" + "1" + "000000000", car.GetDataString());

			// Each move scores the speed and the stability by the specs' factors (0.5 and 10).
			int expected = 0;
			float speed = 0f;
			var statuses = new List<CarStatus>();
			car.OnCarSpeedChanged += (sender, value) => speed = value;
			car.OnCarStabilityChanged += (stability, jump) => expected += (int)(speed * 0.5f + stability * 10f);
			car.OnCarStatusChanged += (sender, status, value) => statuses.Add(status);
			(int car, int lap, bool goal) lapEnd = (-1, 0, false);
			car.OnEnterLapEnd += (idx, lap, goal) => lapEnd = (idx, lap, goal);
			car.Dash(0f);
			car.TurnOn();
			for (int i = 0; i < 100; i++) car.UpdateCar(0.02f);
			Assert.True(car.Score > 0 && car.Score == expected);
			string data = car.GetDataString();
			Assert.Equal("0001" + car.Score.ToString("000000") + "1", data.Substring(0, 11));
			Assert.True(car.CarProgress > 0.2f && int.Parse(data.Substring(17, 3)) == Mathf.FloorToInt(car.CarProgress * 100));

			// Paused, the car holds: no score, no move, and the string says so.
			car.Pause = true;
			int held = car.Score;
			for (int i = 0; i < 20; i++) car.UpdateCar(0.02f);
			Assert.Equal(held, car.Score);
			Assert.Equal('1', car.GetDataString()[2]);
			car.Pause = false;

			// At the end of the lane the car reaches the goal: lap 2, switched off, and the string's goal flag.
			for (int i = 0; i < 1000 && !car.Goal; i++) car.UpdateCar(0.02f);
			Assert.Equal((0, 2, true), lapEnd);
			Assert.False(car.IsTurnedOn);
			Assert.Equal(1f, car.CarProgress);
			Assert.Equal("01", car.GetDataString().Substring(0, 2));
			Assert.Equal('2', car.GetDataString()[10]);
			// The lane's segments on the way: the start, the climb, its end, and the start line again as the goal wraps the lane.
			Assert.Equal(new[] { CarStatus.Steady, CarStatus.Climb, CarStatus.Steady, CarStatus.Steady }, statuses);
		}
	

		[Fact]
		public void RaceSoundPlaysTheClipsOfTheRaceEvents()
		{
			// The UI root holds the AudioManager with the game's sound effects.
			GameManager.InstantiateGameManager();
			var ui = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainUI"));
			PlayerLoop.RunFrames(2);
			var parts = Parts();
			var clips = new[] { "curve", "slow1", "slow2", "fast", "wave", "landing" }.Select(n => new AudioClip(n, 0.5f)).ToArray();
			var car = new GameObject("CAR00").AddComponent<CarStatusController>();
			var track = StraightTrack(new LaneEventData(0, LaneEventType.Straight, 0f), new LaneEventData(5, LaneEventType.Wave, 1f), new LaneEventData(8, LaneEventType.Straight, 0f),
				new LaneEventData(12, LaneEventType.Corner, 0.95f), new LaneEventData(16, LaneEventType.Straight, 0f), new LaneEventData(24, LaneEventType.Jump, 20f));
			car.Init(0, Specs(parts, "m_001"), parts.RaceStaticFactors, track, 0, UnityEngine.Object.Instantiate(Resources.Load<ModelCar>("Prefabs/Race/ModelCar")), clips, 0.8f);
			new GameObject("RaceAudio").AddComponent<RaceAudioController>().Set(new[] { car });

			car.TurnOn();
			for (int i = 0; i < 2000 && !car.Goal; i++) car.UpdateCar(0.02f);
			Assert.True(car.Goal);
			// The car's own effects: the wave, the corner and the landing after the jump, at the race's effect volume.
			AudioSource carSfx = car.GetComponent<AudioSource>();
			Assert.Equal(new[] { "wave", "curve", "landing" }, carSfx.played.Select(c => c.name));
			Assert.Equal(0.8f, carSfx.volume);
			// The race's effects through the AudioManager: the motor on at the start and off at the goal.
			var played = ui.GetComponentsInChildren<AudioSource>(true).SelectMany(s => s.played).Select(c => c.name).ToList();
			Assert.Contains("sfx_race_car_on", played);
			Assert.Contains("sfx_race_car_off", played);
		}
	

		// The game's managers on a fresh data folder, with the built-in bundles installed as DLCManager does in its BUILD_IN mode.
		string dataPath;

		public override void Dispose()
		{
			base.Dispose();
			if (dataPath != null) try { Directory.Delete(dataPath, true); } catch (IOException) { }
		}

		void InstallBundles()
		{
			dataPath = Path.Combine(Path.GetTempPath(), "minilegend-race-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataPath);
			Application.persistentDataPath = dataPath;
			PlayerPrefs.Reload();
			GameManager.InstantiateGameManager();
			bool installed = false;
			GameManager.DLCManager.InstallBuildInAssets(() => installed = true);
			Assert.True(PlayerLoop.RunUntil(() => installed));
		}

		static Track LoadTrack(string trackId)
		{
			AssetBundle bundle = null;
			ResourcesManager.GetTrackData(trackId, b => bundle = b);
			Assert.True(PlayerLoop.RunUntil(() => bundle != null));
			return UnityEngine.Object.Instantiate(bundle.mainAsset as GameObject).GetComponent<Track>();
		}

		[Fact]
		public void TrackBuilderLaysTheShippedTrackAndTheCameraFollowsACarOverItsJump()
		{
			InstallBundles();
			var race = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Race/Race"));
			PlayerLoop.Frame();
			var builder = race.GetComponentInChildren<TrackBuilder>();
			// tk_003: a straight of 5, a jump, a corner, a lane change, a corner, a straight of 5 and two corners; three laps in three lanes.
			Track track = LoadTrack("tk_003");
			builder.trackData = track;
			builder.BuildTrack();
			Assert.Equal(8, builder.partsList.Count);
			Assert.Equal(new Vector3(0f, 0f, 50f), builder.partsList[1].transform.localPosition);
			Assert.Equal(3, track.lanesData.numOfLanes);
			Assert.Equal(3, track.CountLapLengths().Length);
			RaceCameraConroller cameras = builder.cameraConroller;
			Assert.Equal(3, cameras.NumOfCameraPoints);

			// A car on the first lane; it takes off at the jump and lands further on.
			var car = new GameObject("car").AddComponent<CarMovement>();
			car.Init(0, track, 0, 0.2f, 9.81f);
			var events = new List<LaneEventType>();
			float highest = 0f;
			car.AddTrackPointCallback((idx, e) => { events.Add(e.type); if (e.type == LaneEventType.Jump) car.StartJump(e.value); });
			car.AddMoveCallback(p => highest = Mathf.Max(highest, car.transform.position.y));
			car.Speed = 20f;
			car.StartMove();
			cameras.SetTarget(car.transform);
			cameras.FocusStartPoint();
			cameras.CameraOn();
			Assert.True(cameras.targetCam.gameObject.activeSelf);
			Assert.Equal(50f, cameras.FieldOfView);
			cameras.ChangeCameraPoint(0);
			for (int i = 0; i < 150; i++)
			{
				car.UpdateMove(0.02f);
				cameras.UpdateCamera();
			}
			Assert.Equal(new[] { LaneEventType.Straight, LaneEventType.Straight, LaneEventType.Jump, LaneEventType.Landing }, events.Take(4));
			Assert.True(highest > 0.2f);
			// The chase camera rides behind and above the car, looking at it.
			Transform cam = cameras.targetCam.transform;
			Vector3 expected = car.transform.position + car.transform.rotation * new Vector3(0f, 6f, -12f);
			Assert.True(Vector3.Distance(expected, cam.position) < 0.01f);
			Vector3 toCar = (car.transform.position + cameras.targetOffset - cam.position).normalized;
			Assert.True(Vector3.Dot(cam.forward, toCar) > 0.99f);
			Assert.Equal(60f, cameras.FieldOfView);
		}
	}
}

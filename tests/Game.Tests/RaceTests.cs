using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The race's rules, on the shipped parts and race data.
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
	

		// A car that stops (speed 0) after the lane's last event and before the goal keeps moving on it, every frame.
		[Fact]
		public void ACarStoppedPastTheLanesLastEventStaysOnTheTrack()
		{
			var car = new GameObject("car").AddComponent<MoveOnTrack>();
			car.Init(0, StraightTrack(new LaneEventData(0, LaneEventType.Straight, 0f), new LaneEventData(10, LaneEventType.Corner, 0.95f)), 0, 0.2f, 9.81f);
			var events = new List<LaneEventType>();
			car.AddTrackPointCallback((idx, e) => events.Add(e.type));
			car.AddMoveCallback(p => { });
			car.Speed = 20f;
			car.StartMove();
			for (int i = 0; i < 80; i++) car.UpdateMove(0.02f);
			Assert.Equal(new[] { LaneEventType.Straight, LaneEventType.Corner }, events);
			car.Speed = 0f;
			for (int i = 0; i < 3; i++) car.UpdateMove(0.02f);
			Assert.Equal(2, events.Count);
		}

		[Fact]
		public void RaceSoundPlaysTheClipsOfTheRaceEvents()
		{
			// The UI root holds the AudioManager with the game's sound effects.
			GameManager.InstantiateGameManager();
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainUI"));
			PlayerLoop.RunFrames(2);
			var parts = Parts();
			var clips = new[] { "curve", "slow1", "slow2", "fast", "wave", "landing" }.Select(n => new AudioClip(n, 0.5f)).ToArray();
			var car = new GameObject("CAR00").AddComponent<CarStatusController>();
			var track = StraightTrack(new LaneEventData(0, LaneEventType.Straight, 0f), new LaneEventData(5, LaneEventType.Wave, 1f), new LaneEventData(8, LaneEventType.Straight, 0f),
				new LaneEventData(12, LaneEventType.Corner, 0.95f), new LaneEventData(16, LaneEventType.Straight, 0f), new LaneEventData(24, LaneEventType.Jump, 20f));
			car.Init(0, Specs(parts, "m_001"), parts.RaceStaticFactors, track, 0, UnityEngine.Object.Instantiate(Resources.Load<ModelCar>("Prefabs/Race/ModelCar")), clips, 0.8f);

			car.TurnOn();
			for (int i = 0; i < 2000 && !car.Goal; i++) car.UpdateCar(0.02f);
			Assert.True(car.Goal);
			// The car's own effects: the wave, the corner and the landing after the jump, at the race's effect volume.
			AudioSource carSfx = car.GetComponent<AudioSource>();
			Assert.Equal(new[] { "wave", "curve", "landing" }, carSfx.played.Select(c => c.name));
			Assert.Equal(0.8f, carSfx.volume);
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

			// On a lane of unequal segments (2 and 6 long in turn), a fast car goes on forward from one segment into the next.
			Track uneven = StraightTrack();
			for (int i = 0; i < uneven.lanesData.pointsPosition.Length; i++) uneven.lanesData.pointsPosition[i].z = i * 4f - i % 2 * 2;
			var racer = new GameObject("racer").AddComponent<CarMovement>();
			racer.Init(0, uneven, 0, 0.2f, 9.81f);
			int segment = 0;
			racer.AddTrackPointCallback((idx, e) => { });
			racer.AddMoveCallback(p => segment = p);
			racer.Speed = 40f;
			racer.StartMove();
			float z = 0f;
			for (int i = 0; i < 60; i++)
			{
				racer.UpdateMove(0.02f);
				Assert.True(segment == 0 || racer.transform.position.z >= z);
				z = racer.transform.position.z;
			}
		}
	

		[Fact]
		public void RaceHudCountsDownAndShowsTheRace()
		{
			// The UI root, and the race HUD as InGameAction finds it among the panels.
			GameManager.InstantiateGameManager();
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainUI"));
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Race/Race"));
			PlayerLoop.RunFrames(2);
			var hud = (RaceStatusPanelView)MainUIController.Instance.AddPanelView(MainUIController.PanelViewID.RaceStatus);
			Assert.Same(hud, MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.RaceStatus));
			Text Label(string path) { return hud.transform.Find(path).GetComponent<Text>(); }

			hud.Setup("TEST_TA", 3, new[] { 0.5f, 0.3f, 0.2f, 0f }, new[] { 1f, 0.98f, 0.95f, 0.9f, 0.8f }, new[] { 240f, 250f, 260f });
			hud.SetupCarProgress(2, 0);
			hud.InitTaResult(-1, 3);
			Assert.Equal("03", Label("Top/TotalLap").text);
			Assert.Equal(3, hud.transform.Find("Bottom/LapRecord/Holder").childCount);

			// The count down: the player holds the start button, the lights go out one by one, the race starts; letting go releases the car.
			bool ready = false, started = false;
			float released = -1f;
			hud.ShowCarControl(() => ready = true);
			Assert.True(ready);
			hud.ReadyToCountDown(false, () => started = true, over => released = over);
			var lights = new List<string>();
			Image[] lamps = hud.transform.Find("Top/CountDown").GetComponentsInChildren<Image>();
			string Lamps() { return string.Join(" ", lamps.Select(l => l.sprite == null ? "-" : l.sprite.name.Replace("race_light_", ""))); }
			GameRun.StartButton(hud, true);
			PlayerLoop.RunUntil(() => { if (lights.Count == 0 || lights[lights.Count - 1] != Lamps()) lights.Add(Lamps()); return started; });
			Assert.Equal(new[] { "red off off off", "red red off off", "red red red off", "green green green green" }, lights);
			Assert.True(Time.time > 3f);
			GameRun.StartButton(hud, false);
			Assert.True(released >= 0f && released < 0.1f);

			// What the race reports shows: speed, lap, lap times, score, time, the bars and the cars' places.
			hud.Speed = 19.52f;
			hud.Lap = 2;
			hud.AddLapRecord(1, 6540);
			hud.Score = 1234;
			hud.TimePass = 65432;
			hud.Stability = 0.6f;
			hud.UpdateCarProgress(0, 0.5f);
			hud.UpdateCarProgress(1, 0.25f);
			Assert.Equal("19.5", Label("Top/Speed").text);
			Assert.Equal("02", Label("Top/Lap").text);
			Assert.Equal("00:06.540", hud.transform.Find("Bottom/LapRecord/Holder").GetChild(0).Find("Time").GetComponent<Text>().text);
			Assert.Equal("001234", Label("Top/Score/Value").text);
			Assert.Equal("01:05.432", Label("Top/TimePass/Value").text);
			Assert.Equal(new Vector2(0.6f, 1f), hud.transform.Find("Bottom/Stability/Fill").GetComponent<RectTransform>().anchorMax);
			Assert.Equal(new Vector2(300f, 0f), hud.transform.Find("Top/Progress/Car0").GetComponent<RectTransform>().anchoredPosition);
			Assert.Equal("001234" + "065432" + "000000" + "2" + "2" + "050" + "025" + "000" + "060" + "3" + "006540" + "000000" + "000000", hud.GetDataString());

			// The time-attack result: the time counts up to the race's, a new best record shows, then ok leaves.
			bool left = false;
			hud.ShowTaResultBox(true, 65432, () => left = true);
			Transform result = hud.transform.Find("Result");
			Assert.True(result.Find("TimeAttack").gameObject.activeSelf && result.Find("Skip").gameObject.activeSelf);
			Assert.True(PlayerLoop.RunUntil(() => result.Find("Ok").gameObject.activeSelf, 600));
			Assert.Equal("01:05.432", result.Find("TimeAttack/Time/Value").GetComponent<Text>().text);
			Assert.Equal("01:05.432", result.Find("TimeAttack/BestTime/Value").GetComponent<Text>().text);
			result.Find("Ok").GetComponent<Button>().onClick.Invoke();
			Assert.True(left);

			// The pause button asks the race's page to pause, telling it whether the race is paused now.
			var asked = new List<bool>();
			hud.OnPaused = paused => asked.Add(paused);
			hud.transform.Find("Top/PauseButton").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(new[] { false }, asked);
		}
	

		[Fact]
		public void RaceManagerLoadsTheStagesEnvironmentAndTrackFromTheirBundles()
		{
			using (var game = new GameRun())
			{
				// StartUp brings up the race's world with the UI once the game data has loaded.
				Assert.True(game.Boot());
				Assert.True(PlayerLoop.RunUntil(() => RaceManager.Instance != null));
				GameObject race = RaceManager.Instance.gameObject;
				PlayerLoop.Frame();
				Dictionary<string, object> Car(string motor) => new Dictionary<string, object> { { "name", motor }, { "body", Item("body", "sh_001") }, { "chassis", Item("chassis", "c_001") },
					{ "motor", Item("motor", motor) }, { "gearset", Item("gearset", "gr_001") }, { "wheel", Item("wheel", "wh_001") }, { "tire", Item("tire", "tr_001") } };
				var racers = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "player", true }, { "car", Car("m_001") } }, new Dictionary<string, object> { { "car", Car("m_002") } } };
				// Story stage a1s1: track tk_001 in the environment env_001.
				RaceManager.Instance.SetupData(RaceMode.TEST_TA, racers, GameDataManager.StageDataManager.GetStoryStage("a1s1"), false);
				var steps = new List<string>();
				RaceManager.Instance.Load((progress, step) => steps.Add(step));
				Assert.True(PlayerLoop.RunUntil(() => steps.Contains("LOADING_CARS") || steps.Any(x => x.Contains("ERROR"))));
				Assert.Equal(new[] { "LOADING_ENVIRONMENT", "LOADING_TRACK", "LOADING_CARS" }, steps.Take(3));
				// The environment stands in its holder, the track (its length checked against the track table) is laid by the builder.
				Transform holder = race.transform.Find("Environment");
				Assert.Equal(1, holder.childCount);
				Assert.Equal("env_001", holder.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial.name.Replace(" (Instance)", ""));
				Track track = race.GetComponentInChildren<Track>();
				Assert.Equal(Convert.ToInt32(GameDataManager.StageDataManager.GetTrack("tk_001")["length"]), track.lanesData.pointsPosition.Length);
				Assert.Same(race.transform, track.transform.parent);
				Assert.Equal(8, race.GetComponentInChildren<TrackBuilder>().partsList.Count);
				Assert.Equal(3, race.GetComponentInChildren<RaceCameraConroller>().NumOfCameraPoints);
			}
		}
	

		[Fact]
		public void PrototypeHelpersFollowTiltFaceAndPlayOverFrames()
		{
			// Follower: a camera eases to 5 above and 10 behind its target, looking at it.
			var target = new GameObject("car").transform;
			target.position = new Vector3(10f, 0f, 20f);
			target.eulerAngles = new Vector3(0f, 90f, 0f);
			var follower = new GameObject("follower").AddComponent<Follower>();
			follower.target = target;
			follower.transform.position = new Vector3(0f, 30f, -50f);
			PlayerLoop.RunFrames(2);
			float firstGap = Vector3.Distance(follower.transform.position, target.TransformPoint(new Vector3(0f, 5f, -10f)));
			PlayerLoop.RunSeconds(3f);
			Assert.True(Vector3.Distance(follower.transform.position, target.TransformPoint(new Vector3(0f, 5f, -10f))) < firstGap * 0.05f);
			Assert.True(Vector3.Dot(follower.transform.forward, (target.position - follower.transform.position).normalized) > 0.999f);

			// TiltWindow: a panel leans toward the pointer, up to its range.
			var window = new GameObject("window").AddComponent<TiltWindow>();
			Input.mousePosition = new Vector3(Screen.width, Screen.height, 0f);
			PlayerLoop.RunSeconds(3f);
			Assert.True(Quaternion.Angle(Quaternion.Euler(-3f, 5f, 0f), window.transform.localRotation) < 0.1f);

			// Billboard: a label turns to the main camera.
			var cam = new GameObject("camera") { tag = "MainCamera" }.AddComponent<Camera>();
			cam.transform.position = new Vector3(0f, 10f, -10f);
			var label = new GameObject("label").AddComponent<Billboard>();
			PlayerLoop.Frame();
			Assert.True(Vector3.Dot(label.transform.forward, cam.transform.position.normalized) > 0.999f);

			// TestPlayVideo: the steering prototype's film plays full screen once it starts.
			new GameObject("video").AddComponent<TestPlayVideo>();
			PlayerLoop.Frame();
			Assert.Equal(new[] { "test3.mp4" }, Handheld.playedMovies);
		}
	

		[Fact]
		public void StoryAndEventRacesCostTheirTicketsAndAWinPaysTheStagesRewards()
		{
			using (var game = new GameRun())
			{
				// A player of the server's (past the tutorial), signed in by the stored credential as the title's start does.
				Assert.True(game.Boot());
				var account = game.Server.AddPlayer("Racer", "av_01", "pack_a");
				account.Info["tutorialDone"] = true;
				GameLocalSaveManager.SetPlayerCredential(account.Id, account.Secret);
				bool? signedIn = null;
				PlayerAPIHandler.Login(ok => signedIn = ok);
				Assert.True(PlayerLoop.RunUntil(() => signedIn != null) && signedIn == true);
				// the player bar, as the main page's loading sets it
				Assert.True(PlayerLoop.RunUntil(() => MainUIController.Instance != null && MainUIController.Instance.UIFsm != null));
				MainUIController.MenuPair.SetPlayerInfo((PlayerInfoBar)MainUIController.Instance.AddPanelView(MainUIController.PanelViewID.PlayerInfo));
				var player = GameDataManager.PlayerDataManager;
				int stamina = player.GetStamina(StaminaType.Stamina), exp = player.TotalExp;

				// a1s2 costs 3 stamina; the race starts on the server with its id.
				string raceId = null;
				RaceAPIHandler.StartStoryRace("a1s2", new Dictionary<string, object>(), (ok, id) => raceId = ok ? id : "");
				Assert.True(PlayerLoop.RunUntil(() => raceId != null) && raceId != "");
				Assert.Equal(stamina - 3, Convert.ToInt32(((Dictionary<string, object>)player.StaminaData["Stamina"])["qty"]));

				// Won with two stars: the stage's 40 exp and 200 coins, and its record.
				Dictionary<string, object> result = null;
				RaceAPIHandler.FinishStoryRace("a1s2", raceId, 2, new Dictionary<string, object> { { "stars", 2 } }, (ok, r) => result = r);
				Assert.True(PlayerLoop.RunUntil(() => result != null));
				Assert.Equal(exp + 40, player.TotalExp);
				Assert.Equal(2, player.GetStageRank("a1s2"));
				Assert.Equal("STORY", result["mode"]);
				Assert.Equal(2, ((List<object>)result["rewards"]).Count);
				Assert.Equal(2, Convert.ToInt32(((Dictionary<string, object>)((Dictionary<string, object>)account.Progress["a1"])["a1s2"])["rank"]));

				// An event race costs an event key and pays its stage's rewards the same way.
				int keys = Convert.ToInt32(((Dictionary<string, object>)player.StaminaData["EventKey"])["qty"]);
				string eventRaceId = null;
				RaceAPIHandler.StartActivityRace("e1", "e1s1", 1, new Dictionary<string, object>(), (ok, id) => eventRaceId = ok ? id : "");
				Assert.True(PlayerLoop.RunUntil(() => eventRaceId != null) && eventRaceId != "");
				Assert.Equal(keys - 1, Convert.ToInt32(((Dictionary<string, object>)player.StaminaData["EventKey"])["qty"]));
				result = null;
				RaceAPIHandler.FinishActivityRace("e1", "e1s1", eventRaceId, 1, new Dictionary<string, object>(), (ok, r) => result = r);
				Assert.True(PlayerLoop.RunUntil(() => result != null));
				Assert.Equal(exp + 40 + 30, player.TotalExp);
				Assert.Equal("ACTIVITY", result["mode"]);

				// Too little stamina left: the server refuses the race and the game shows the error.
				var ticket = (Dictionary<string, object>)((Dictionary<string, object>)game.Server.PlayerStates[account.Id]["stamina"])["Stamina"];
				ticket["qty"] = 2;
				bool? started = null;
				RaceAPIHandler.StartStoryRace("a1s2", new Dictionary<string, object>(), (ok, id) => started = ok);
				Assert.True(PlayerLoop.RunUntil(() => game.Server.Log.Any(l => l.Contains("race/story") && l.Contains("400"))));
				PlayerLoop.RunFrames(5);
				Assert.Null(started);
				Assert.Equal(2, Convert.ToInt32(ticket["qty"]));
			}
		}
	

		// A racer as the modes hand them to RaceManager: a car of the given motor on the start parts, the player's marked.
		static Dictionary<string, object> Racer(string motor, bool player = false)
		{
			var car = new Dictionary<string, object> { { "name", motor }, { "body", Item("body", "sh_001") }, { "chassis", Item("chassis", "c_001") }, { "motor", Item("motor", motor) },
				{ "gearset", Item("gearset", "gr_001") }, { "wheel", Item("wheel", "wh_001") }, { "tire", Item("tire", "tr_001") }, { "frontstay", Item("frontstay", "stf_001") },
				{ "frontroller", Item("roller", "rr_001") } };
			var racer = new Dictionary<string, object> { { "car", car } };
			if (player) racer["player"] = true;
			return racer;
		}

		// Boots the game with its resources (the parts' meshes), as the race needs them.
		static void Boot(GameRun game)
		{
			Assert.True(game.Boot());
			Assert.True(GameRun.RunUntil(() => RaceManager.Instance != null && MainUIController.Instance != null && MainUIController.Instance.UIFsm != null));
			bool? resources = null;
			ResourcesManager.Initialize(ok => resources = ok);
			Assert.True(GameRun.RunUntil(() => resources != null) && resources == true);
		}

		// Loads a race through RaceManager.SetupData and Load, as the modes start it.
		static void LoadRace(RaceMode mode, Dictionary<string, object> stage, int lane, params Dictionary<string, object>[] racers)
		{
			RaceManager.Instance.SetupData(mode, racers.ToList(), stage, false, lane);
			string step = null;
			RaceManager.Instance.Load((progress, s) => step = s);
			Assert.True(GameRun.RunUntil(() => step == "FINISHED" || (step != null && step.Contains("ERROR"))), step);
			Assert.Equal("FINISHED", step);
		}

		[Fact]
		public void ARaceRunsFromTheCountDownToItsResultByTheStagesRules()
		{
			using (var game = new GameRun())
			{
				// Story stage a1s1 (win_opponent 1: only first place wins; a star more for a score over 9000, another for under 15 s):
				// the player's fast motor against a slow one, on the same lane.
				Boot(game);
				LoadRace(RaceMode.STORY, GameDataManager.StageDataManager.GetStoryStage("a1s1"), 0, Racer("m_002", true), Racer("m_001"));
				var hud = (RaceStatusPanelView)MainUIController.Instance.AddPanelView(MainUIController.PanelViewID.RaceStatus);
				CarStatusController[] cars = RaceManager.Instance.GetComponentsInChildren<CarStatusController>().OrderBy(c => c.name).ToArray();
				var goals = new float[2];
				for (int i = 0; i < 2; i++) { int idx = i; cars[i].OnEnterLapEnd += (car, lap, goal) => { if (goal) goals[idx] = Time.time; }; }
				bool? won = null;
				Dictionary<string, object> result = null;
				int score = 0;
				RaceManager.Instance.onEndRace = (w, r) => { won = w; result = r; score = cars[0].Score; };

				// The count down: the opponent sets off when the lights go out, the player's car on its release (a perfect start).
				UnityEngine.Random.InitState(4);
				bool counting = false;
				RaceManager.Instance.SetupView(hud, () => { counting = true; RaceManager.Instance.ReadyToCountDown(); });
				Assert.True(PlayerLoop.RunUntil(() => counting));
				GameRun.StartButton(hud, true);
				Assert.True(PlayerLoop.RunUntil(() => cars[1].IsTurnedOn));
				Assert.True(Time.time > 3f && !cars[0].IsTurnedOn);
				GameRun.StartButton(hud, false);
				Assert.True(cars[0].IsTurnedOn);

				// Two laps; the faster car wins with all three stars, and the slower one comes in later.
				Assert.True(PlayerLoop.RunUntil(() => won != null && cars[1].Goal, 5000));
				Assert.True(won.Value);
				Assert.Equal("02", hud.transform.Find("Top/Lap").GetComponent<Text>().text);
				int time = Convert.ToInt32(result["time"]);
				Assert.True(score > 9000 && time < 15000 && goals[1] > goals[0]);
				Assert.Equal(3, result["stars"]);
				Assert.Equal(1, result["pos"]);
				// The data string: story mode, not failed, at the goal, the score, the stars, the time and the place.
				Assert.StartsWith("101" + score.ToString("000000") + "3" + time.ToString("000000") + "1", (string)result["raceData"]);
			}
		}
	

		[Fact]
		public void ACarWhoseStabilityFailsLeavesTheTrackAtACornerAndLosesTheRace()
		{
			using (var game = new GameRun())
			{
				// Story stage a1s2 (tk_002: three laps of four corners and a wave, each draining stability, more than its one roller
				// wins back on the fast motor and gearset): the fast car loses a little more at each, lap after lap.
				Boot(game);
				var fast = Racer("m_002", true);
				((Dictionary<string, object>)fast["car"])["gearset"] = Item("gearset", "gr_002");
				LoadRace(RaceMode.STORY, GameDataManager.StageDataManager.GetStoryStage("a1s2"), 0, fast, Racer("m_001"));
				var hud = (RaceStatusPanelView)MainUIController.Instance.AddPanelView(MainUIController.PanelViewID.RaceStatus);
				CarStatusController[] cars = RaceManager.Instance.GetComponentsInChildren<CarStatusController>().OrderBy(c => c.name).ToArray();
				CarStatusController player = cars[0];
				Mini4WD physics = player.GetComponent<Mini4WD>();
				// Its stability segments (safe, normal, danger, deadline) as the car's specs cut them: below the safe one a corner may throw it.
				float safeEnd = player.carSpecs.stabSegments.Skip(1).Sum();
				var corners = new List<float>();
				player.OnCarStatusChanged += (car, status, value) => { if (status == CarStatus.Turn) corners.Add(physics.Stability); };
				float failedAt = -1f;
				int cornersBeforeFail = 0;
				float speedAtFail = 0f;
				player.OnCarFail += idx => { failedAt = Time.time; cornersBeforeFail = corners.Count; speedAtFail = physics.ResultSpeed; };
				bool? won = null;
				Dictionary<string, object> result = null;
				RaceManager.Instance.onEndRace = (w, r) => { won = w; result = r; };

				UnityEngine.Random.InitState(7);
				bool counting = false;
				RaceManager.Instance.SetupView(hud, () => { counting = true; RaceManager.Instance.ReadyToCountDown(); });
				Assert.True(PlayerLoop.RunUntil(() => counting));
				GameRun.StartButton(hud, true);
				Assert.True(PlayerLoop.RunUntil(() => cars[1].IsTurnedOn));
				float start = Time.time;
				GameRun.StartButton(hud, false);
				Assert.True(PlayerLoop.RunUntil(() => failedAt > 0f, 5000));

				// It passed the corners it entered in the safe segment (whose fail rate is nought), and flew off at one entered
				// below it, in the second lap or later: failed, not at the goal.
				Assert.Contains(corners.Take(cornersBeforeFail - 1), s => s > safeEnd);
				Assert.True(corners[cornersBeforeFail - 1] <= safeEnd);
				Assert.True(player.Lap >= 2);
				Assert.True(player.Failed && !player.Goal);
				// Off the track, its motor off: it flies on where it was heading, away from the lane, slowing down.
				Vector3[] lane = player.GetComponent<MoveOnTrack>().PosPath;
				float Off() { return lane.Min(p => Vector3.Distance(new Vector3(p.x, 0f, p.z), new Vector3(player.transform.position.x, 0f, player.transform.position.z))); }
				float offAtFail = Off();
				Assert.True(PlayerLoop.RunUntil(() => won != null, 500));
				Assert.True(Off() > offAtFail + 0.5f);
				Assert.True(physics.ResultSpeed < speedAtFail);

				// Lost: no stars, the last place, the time stopped when it left; the data string says failed, not at the goal.
				Assert.False(won.Value);
				Assert.Equal(0, result["stars"]);
				Assert.Equal(2, result["pos"]);
				int time = Convert.ToInt32(result["time"]);
				Assert.InRange(time, (failedAt - start - 0.1f) * 1000f, (failedAt - start + 0.1f) * 1000f);
				string data = string.Concat(((string)result["raceData"]).Select((c, i) => c >= 'A' ? new string(((string)result["raceData"])[i - 1], c - 'A' + 2) : c.ToString()));
				Assert.StartsWith("110" + player.Score.ToString("000000") + "0" + time.ToString("000000") + "2", data);
				Assert.StartsWith("10", player.GetDataString());
			}
		}

		static MainUIController UI { get { return MainUIController.Instance; } }

		// Boots and signs a new player in from the title, as far as the main page; past the tutorial on the server too (so its
		// races are not the tutorial's).
		static void SignInToMain(GameRun game)
		{
			RaceModeTests.ReachMain(game).Info["tutorialDone"] = true;
		}

		// A story race of a1s1 (the fast motor against the stage's enemy) entered from the story's stage menu and its car-select
		// page. The race page loads it and counts down; the player holds and lets go at the green light.
		static RaceStatusPanelView RunStoryRace(GameRun game, out CarStatusController player)
		{
			StoryTests.SelectStageAndStart(game, StoryTests.ReachStageMenu(game, StoryTests.NewPlayer(game)), "a1s1");

			RaceStatusPanelView hud = null;
			game.Until(() => UI.UIFsm.ActiveStateName == "InGame" && (hud = UI.GetPanelView(MainUIController.PanelViewID.RaceStatus) as RaceStatusPanelView) != null);
			CarStatusController car = null;
			game.Until(() => (car = RaceManager.Instance.GetComponentsInChildren<CarStatusController>().FirstOrDefault(c => c.name == "CAR00")) != null);
			PlayerLoop.RunFrames(300);
			UnityEngine.Random.InitState(3);
			GameRun.DashStart(hud);
			Assert.True(car.IsTurnedOn);
			player = car;
			return hud;
		}

		[Fact]
		public void LeavingAStoryRaceAsksFirstThenEndsItAndGoesBackToTheStages()
		{
			using (var game = new GameRun())
			{
				CarStatusController player;
				RaceStatusPanelView hud = RunStoryRace(game, out player);
				PlayerLoop.RunSeconds(1f);

				// Leave (the pause button): the race holds and asks; yes ends it, unfinished, and the page goes back to the race menu.
				hud.transform.Find("Top/PauseButton").GetComponent<Button>().onClick.Invoke();
				PlayerLoop.RunFrames(10);
				Assert.True(RaceManager.Instance.Pause && player.Pause);
				var popup = PopupController.GetCurrentTopPupup();
				Assert.IsType<ConfirmPopup>(popup);
				Assert.Contains(Twitchy.Localization.TwitchyDynamicLocalizer.Get("LEAVE_RACE"), popup.GetComponentsInChildren<Text>(true).Select(t => t.text));
				popup.InternalButtonAry[0].Btn.onClick.Invoke();
				game.Until(() => UI.UIFsm.ActiveStateName == "ActEventMenu");
				Assert.False(UI.UIFsm.FsmVariables.BoolVariables.First(v => v.Name == "winRace").Value);
				Assert.False(player.Goal);
				// the race is taken down: its cars and the race page's HUD; the server never heard of an end
				Assert.Empty(RaceManager.Instance.GetComponentsInChildren<CarStatusController>());
				Assert.Null(UI.GetPanelView(MainUIController.PanelViewID.RaceStatus));
				Assert.DoesNotContain(game.Server.Log, l => l.Contains("/race/story/r"));
			}
		}

		[Fact]
		public void AStoryRaceWonShowsItsStarsTimeScoreExpAndRewardsInTheResult()
		{
			using (var game = new GameRun())
			{
				CarStatusController player;
				RaceStatusPanelView hud = RunStoryRace(game, out player);
				int level, exp, maxExp;
				GameDataManager.PlayerDataManager.ExpToLevelData(GameDataManager.PlayerDataManager.TotalExp, out level, out exp, out maxExp);
				// (the player's purse as the game holds it: the main page's daily bonus, taken on the server, comes in with the finish's answer)
				int Coins() { return GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins); }
				int coins = -1;
				Dictionary<string, object> raced = null;
				RaceManager.Instance.onEndRace += (won, result) => { raced = result; coins = Coins(); };
				int score = -1;
				RaceManager.Instance.onShowResult = () => score = player.Score;

				// Won: the mode's finish call on the server gives the stage's 20 exp and 100 coins; the result counts up the time, the
				// score, and the exp and coins the answer brought.
				game.Until(() => raced != null);
				Transform box = hud.transform.Find("Result/Story");
				game.Until(() => box.gameObject.activeInHierarchy);
				Assert.Contains(game.Server.Log, l => l.StartsWith("POST /race/story/r1 200"));
				game.Until(() => hud.transform.Find("Result/Ok").gameObject.activeInHierarchy);
				string Field(string path) { return box.Find(path).GetComponent<Text>().text; }
				Assert.Equal(new[] { true, true, true }, Enumerable.Range(0, 3).Select(i => box.Find("Stars/Star" + i).gameObject.activeSelf));
				int time = Convert.ToInt32(raced["time"]);
				Assert.Equal(string.Format("{0:00}:{1:00}.{2:000}", time / 60000, time / 1000 % 60, time % 1000), Field("Time/Value"));
				Assert.Equal(score.ToString(), Field("Score/Value"));
				Assert.Equal((Coins() - coins).ToString(), Field("Coins/Value"));
				Assert.Equal("20", Field("Exp/Value"));
				// the player's level and exp bar, now 20 further on; no items among the rewards
				int newLevel, newExp;
				GameDataManager.PlayerDataManager.ExpToLevelData(GameDataManager.PlayerDataManager.TotalExp, out newLevel, out newExp, out maxExp);
				Assert.Equal("LV " + newLevel, Field("Level/Level"));
				Assert.Equal(newExp + "/" + maxExp, Field("Level/Value"));
				Assert.True(box.Find("NoReward").gameObject.activeSelf);
				Assert.Equal(0, box.Find("Items").childCount - 1);

				// Ok: the stage's end dialog (one line, tapped on), then the race menu.
				hud.transform.Find("Result/Ok").GetComponent<Button>().onClick.Invoke();
				game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.Dialog) != null && UI.GetPanelView(MainUIController.PanelViewID.Dialog).IsPanelShown);
				PlayerLoop.RunSeconds(1f);
				UI.GetPanelView(MainUIController.PanelViewID.Dialog).transform.Find("Next").GetComponent<Button>().onClick.Invoke();
				game.Until(() => UI.UIFsm.ActiveStateName == "ActEventMenu");
			}
		}

		[Fact]
		public void TheTimeAttackPageRunsARaceToItsResultAndBack()
		{
			using (var game = new GameRun())
			{
				// Signed in on the main page, then the time-attack lobby: join, then start a run with the main car.
				SignInToMain(game);
				GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CHAMPION);
				game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.MapMenu) != null && UI.GetPanelView(MainUIController.PanelViewID.MapMenu).IsPanelShown);
				PlayerLoop.RunFrames(60);
				UI.GetPanelView(MainUIController.PanelViewID.MapMenu).ButtonList[4].onClick.Invoke();
				game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.TimeAttack) != null && UI.GetPanelView(MainUIController.PanelViewID.TimeAttack).IsPanelShown);
				var lobby = (TimeAttackPanel)UI.GetPanelView(MainUIController.PanelViewID.TimeAttack);
				game.Until(() => lobby.transform.Find("Body/Buttons/StartRace/Label").GetComponent<Text>().text != "");
				PlayerLoop.RunFrames(60);
				lobby.ButtonList[(int)TimeAttackPanel.ButtonAction.StartRace].onClick.Invoke();
				game.Until(() => GameDataManager.PvpDataManager.HasTimeAttackTicketRecord);
				PlayerLoop.RunFrames(60);
				lobby.ButtonList[(int)TimeAttackPanel.ButtonAction.StartRace].onClick.Invoke();

				// The race page loads the race and counts down; the player holds and lets go at the green light.
				RaceStatusPanelView hud = null;
				game.Until(() => UI.UIFsm.ActiveStateName == "InGame" && (hud = UI.GetPanelView(MainUIController.PanelViewID.RaceStatus) as RaceStatusPanelView) != null);
				CarStatusController player = null;
				game.Until(() => (player = RaceManager.Instance.GetComponentInChildren<CarStatusController>()) != null);
				PlayerLoop.RunFrames(300);
				UnityEngine.Random.InitState(3);
				GameRun.DashStart(hud);
				Assert.True(player.IsTurnedOn);
				GameObject box = hud.transform.Find("Result").gameObject;
				Assert.False(box.activeSelf);   // no result box until the race ends

				// Pause: the race holds and the leave confirmation shows; "no" resumes it.
				PlayerLoop.RunSeconds(1f);
				hud.transform.Find("Top/PauseButton").GetComponent<Button>().onClick.Invoke();
				PlayerLoop.RunFrames(10);
				Assert.True(RaceManager.Instance.Pause && player.Pause);
				var popup = PopupController.GetCurrentTopPupup();
				Assert.IsType<ConfirmPopup>(popup);
				float progress = player.CarProgress;
				PlayerLoop.RunSeconds(1f);
				Assert.Equal(progress, player.CarProgress);
				popup.InternalButtonAry[1].Btn.onClick.Invoke();
				PlayerLoop.RunFrames(10);
				Assert.False(RaceManager.Instance.Pause || player.Pause);

				// The end: the mode's finish call takes the time on the server, the record is kept on the device, the result shows it.
				game.Until(() => player.Goal);
				game.Until(() => GameLocalSaveManager.GetRaceRecords("ta_s1").ContainsKey("bestRecord"));
				var best = (Dictionary<string, object>)GameLocalSaveManager.GetRaceRecords("ta_s1")["bestRecord"];
				int time = Convert.ToInt32(best["time"]);
				Assert.True(time < 30000 && UI.UIFsm.FsmVariables.BoolVariables.First(v => v.Name == "winRace").Value);
				Assert.Contains("POST /race/ranked/ta_s1/race 200", game.Server.Log);
				Assert.Contains("POST /race/ranked/ta_s1/race/r1 200", game.Server.Log);
				// Skip shows the result at once: the first run is the player's best, so its time shows as the best time too.
				game.Until(() => box.activeSelf && hud.transform.Find("Result/Skip").gameObject.activeInHierarchy);
				hud.transform.Find("Result/Skip").GetComponent<Button>().onClick.Invoke();
				string shown = string.Format("{0:00}:{1:00}.{2:000}", time / 60000, time / 1000 % 60, time % 1000);
				Assert.Equal(shown, hud.transform.Find("Result/TimeAttack/BestTime/Value").GetComponent<Text>().text);
				PlayerLoop.RunSeconds(10f);
				int[] laps = hud.transform.Find("Bottom/LapRecord").GetComponent<LapRecordBox>().GetLapTimes();
				Assert.True(box.activeSelf);
				Assert.Equal(shown, hud.transform.Find("Result/TimeAttack/Time/Value").GetComponent<Text>().text);
				// Repeat: the box closes; the race starts again from the start line, the camera on the player's car, the lights
				// counting down anew, and no box stands over it.
				var cameras = RaceManager.Instance.GetComponentInChildren<RaceCameraConroller>();
				cameras.SetTarget(null);
				hud.transform.Find("Result/Repeat").GetComponent<Button>().onClick.Invoke();
				Assert.False(box.activeSelf);
				game.Until(() => !player.Goal && player.CarProgress == 0f && cameras.target == player.transform);
				PlayerLoop.RunFrames(300);
				UnityEngine.Random.InitState(3);
				GameRun.DashStart(hud);
				Assert.True(player.IsTurnedOn);
				PlayerLoop.RunSeconds(1f);
				Assert.False(box.activeSelf);
				// The repeated run, on the same dice, races the track as the first did: its 3 laps, each the first run's, summing to
				// its time. Its finish is posted on the same race and taken, its result shows, and Ok goes back to the race menu.
				game.Until(() => player.Goal);
				game.Until(() => box.activeSelf && hud.transform.Find("Result/Ok").gameObject.activeInHierarchy);
				Assert.Equal("03", hud.transform.Find("Top/TotalLap").GetComponent<Text>().text);
				Assert.Equal(3, laps.Count(l => l > 0));
				Assert.Equal(laps, hud.transform.Find("Bottom/LapRecord").GetComponent<LapRecordBox>().GetLapTimes());
				time = laps.Sum();
				Assert.Equal(string.Format("{0:00}:{1:00}.{2:000}", time / 60000, time / 1000 % 60, time % 1000), hud.transform.Find("Result/TimeAttack/Time/Value").GetComponent<Text>().text);
				Assert.Equal(2, game.Server.Log.Count(l => l.StartsWith("POST /race/ranked/ta_s1/race/r1 200")));
				hud.transform.Find("Result/Ok").GetComponent<Button>().onClick.Invoke();
				game.Until(() => UI.UIFsm.ActiveStateName == "ActEventMenu");
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The start, the refusal of altered data, and the data rules the jobs rest on, on the shipped data.
	public class BootTests : EngineTest
	{
		/// <summary>
		/// xUnit makes a new instance of this class for each test, so every test boots its own run.
		/// </summary>
		readonly GameRun game = new GameRun();

		/// <summary>
		/// The engine's statics are reset first, and only then is the run disposed.
		/// </summary>
		public override void Dispose() { base.Dispose(); game.Dispose(); }

		/// <summary>
		/// Builds a dictionary from alternating keys and values, such as Dict("a", 1, "b", 2). Each
		/// key must be a string, a repeated key keeps its last value, and an odd count throws on
		/// the missing last value.
		/// </summary>
		static Dictionary<string, object> Dict(params object[] pairs)
		{
			var d = new Dictionary<string, object>();
			for (int i = 0; i < pairs.Length; i += 2) d[(string)pairs[i]] = pairs[i + 1];
			return d;
		}

		[Fact]
		public void StartUpInstallsTheBundlesAndLoadsTheGameData()
		{
			Assert.True(game.Boot());
			// FindIndex gives -1 for a missing line. With player >= 0 and the strict order, all
			// three lines must be present, in the order PLAYER, STAGE, PVP.
			int player = game.Log.FindIndex(l => l.Contains("Loading PLAYER")), stage = game.Log.FindIndex(l => l.Contains("Loading STAGE")), pvp = game.Log.FindIndex(l => l.Contains("Loading PVP"));
			Assert.True(player >= 0 && player < stage && stage < pvp);
			Assert.True(File.Exists(Path.Combine(game.DataPath, "gameData.unity3d")));
			// The boot's own install records the stageData bundle at version 1. The altered-data
			// test below fakes this same record.
			Assert.Equal(1, GameLocalSaveManager.GetUpdateHistory("stageData"));
			Assert.Contains("POST /dlc 200", game.Server.Log);
			Assert.True(GameDataManager.SystemSettingManager.IsInitialized && GameDataManager.PartsDataManager.IsInitialized && GameDataManager.PlayerDataManager.IsInitialized
				&& GameDataManager.StoreDataManager.IsInitialized && GameDataManager.StageDataManager.IsLoaded && GameDataManager.PvpDataManager.IsInitialized);
			Assert.True(GameDataManager.SystemSettingManager.CheckFunctionUnlock("NEWS"));
			Assert.Equal(3, GameDataManager.PartsDataManager.GetPartsList(PartsType.body).Count);
		}

		[Fact]
		public void AlteredDataIsRefused()
		{
			// The bundles are installed, but the parts table on the device has been edited.
			var altered = Path.Combine(game.DataPath, "altered");
			// The shipped tree is copied, so that the edit below never touches the data that other
			// tests read.
			foreach (var file in Directory.GetFiles(game.Server.DataPath, "*", SearchOption.AllDirectories))
			{
				var copy = Path.Combine(altered, Path.GetRelativePath(game.Server.DataPath, file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			var parts = Path.Combine(altered, "bundles", "gameData", "PartsData.json");
			// This depends on the exact text "rpm": 12000 in PartsData.json. If that text is not
			// found, nothing changes, the boot succeeds and the test fails.
			File.WriteAllText(parts, File.ReadAllText(parts).Replace("\"rpm\": 12000", "\"rpm\": 99000"));
			// A second server on the altered tree builds every bundle from the edited table.
			using (var tampered = new GameServer.Server(altered))
				foreach (var bundle in tampered.DlcVersions.Keys)
				{
					// Each built bundle is written over the installed one. The update history then
					// marks it as installed at version 1, as a boot's own install would.
					File.WriteAllBytes(Path.Combine(game.DataPath, bundle + ".unity3d"), tampered.BuildBundle(bundle));
					GameLocalSaveManager.AddUpdateHistory(bundle, 1);
				}
			// The built-in assets are also marked as installed, along with the bundles.
			GameLocalSaveManager.AddUpdateHistory("InstalledBuildInAssets", 1);

			Assert.False(game.Boot());
			Assert.True(game.Logged("Game data failed: DATA_CHECK_ERROR"));
			// PVP loads last, so the failed check stops the boot before PVP is set up.
			Assert.False(GameDataManager.PvpDataManager.IsInitialized);
			// The error's message over the title; its OK ends the game there.
			game.Until(() => PopupController.IsShowingPopup);
			var popup = PopupController.GetCurrentTopPupup();
			Assert.Equal("The game data on this device has been changed or is damaged. The game cannot start.", popup.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text);
			popup.transform.Find("Buttons/Ok").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			// The frames let the OK handler run through to the quit.
			PlayerLoop.RunFrames(10);
			Assert.True(Application.quitting);
			Assert.Equal("Title", MainUIController.Instance.UIFsm.ActiveStateName);
		}

		// Every key that the shipped tables hand the localizer has a text in each language.
		[Fact]
		public void TheKeysInTheShippedTablesHaveTextsInEachLanguage()
		{
			Assert.True(game.Boot());
			Dictionary<string, object> Table(string bundle, string name) =>
				(Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(game.Server.DataPath, "bundles", bundle, name + ".json")));
			IEnumerable<Dictionary<string, object>> Rows(object table) => ((IDictionary<string, object>)table).Values.OfType<Dictionary<string, object>>();
			var keys = new List<string>();
			// Each stage gives three keys: its act id, its stage id, and the stage id with "_DECS"
			// added.
			foreach (var stage in Rows(Table("stageData", "ActData")).Concat(Rows(Table("stageData", "EventData"))))
				keys.AddRange(new[] { (string)stage["act_id"], (string)stage["stage_id"], stage["stage_id"] + "_DECS" });
			keys.AddRange(((Dictionary<string, object>)Table("stageData", "PvpData")["stages"]).Keys.Select(id => id + "_DECS"));
			foreach (var track in Rows(Table("stageData", "TrackData"))) keys.AddRange(new[] { (string)track["name"], (string)track["type"] });
			// Every speaker and avatar id is checked, except "PLAYER".
			foreach (var line in Table("stageData", "DialogData").Values.Cast<List<object>>().SelectMany(l => l).Cast<Dictionary<string, object>>())
				keys.AddRange(new[] { (string)line["SPEAK"], (string)line["AVATAR_ID"] }.Where(k => k != "PLAYER"));
			// Each row of PartsData is one part type, and the row's keys are the part ids.
			keys.AddRange(Rows(Table("gameData", "PartsData")).SelectMany(type => type.Keys));
			var mods = Table("gameData", "ModData");
			keys.AddRange(((Dictionary<string, object>)mods["Materials"]).Keys);
			foreach (var mod in Rows(mods["Mod"]))
				keys.AddRange(((List<object>)mod["modAttribute"]).Select(a => (string)((Dictionary<string, object>)a)["attribute"]));
			keys.AddRange(((Dictionary<string, object>)mods["Mod"]).Keys);
			keys.AddRange(Table("gameData", "AvatarData").Keys.SelectMany(id => new[] { id, id + "_DESC" }));
			var store = Table("gameData", "StoreData");
			foreach (var section in new[] { "LimitCost", "StaminaRefill", "CoinsPackages", "iapPackages" }) keys.AddRange(((Dictionary<string, object>)store[section]).Keys);
			foreach (var item in ((List<object>)((Dictionary<string, object>)store["itemPackages"])["items"]).Cast<Dictionary<string, object>>()) keys.AddRange(new[] { (string)item["sku"], (string)item["itemId"] });
			keys.AddRange(Table("gameData", "DrawList").Keys);
			// A popup is checked only for the text fields it actually has.
			foreach (var popup in Rows(Table("gameData", "PopupData"))) keys.AddRange(new[] { "TITLE", "MSG", "OK_LABEL", "CANCEL_LABEL" }.Where(popup.ContainsKey).Select(f => (string)popup[f]));

			foreach (var language in new[] { "EN", "ZH-HK" })
			{
				DynamicLocalizer.Language = language;
				// Reading the language back shows that the setter took it, so the second pass
				// really checks ZH-HK.
				Assert.Equal(language, DynamicLocalizer.Language);
				// Distinct lists each missing key only once when the check fails.
				Assert.Empty(keys.Where(k => !Twitchy.Localization.TwitchyLocalizeBase.Exists(k)).Distinct());
			}
		}

		[Fact]
		public void PartsDataManagerLooksUpPartsAndComputesTheirStats()
		{
			Assert.True(game.Boot());
			var parts = GameDataManager.PartsDataManager;
			Assert.Equal(PartsType.frontstay, PartsDataManager.GetPartsTypeByPartId("stf_002"));
			Assert.Equal(PartsType.battery, PartsDataManager.GetPartsTypeByPartId("E0001"));
			Assert.Equal(PartsType.roller, PartsDataManager.GetPartsTypeInMountPoint(EditablePartTypeEnum.midroller));
			Assert.Equal(new[] { "m_001", "m_002" }, parts.GetPartsList(PartsType.motor));
			Assert.Equal(2, Convert.ToInt32(parts.GetPartsDict("sh_002")["grade"]));

			// Part levels: 0, 50, 150, 300, 500 ... exp; 400 exp is level 4, 100 into its 200.
			parts.ExpToLevelData(400, out int level, out int exp, out int maxExp);
			// 400 exp is past the 300 that level 4 starts at. The next level needs 500, so the
			// values are 400 - 300 = 100 and 500 - 300 = 200.
			Assert.Equal((4, 100, 200), (level, exp, maxExp));
			Assert.Equal(300, parts.GetUpgradeCost(3));
			Assert.Equal(200, parts.GetModCost(0, 2));
			Assert.Equal(400, parts.GetModCost(5, 1));

			// A motor's stats grow from level 1 to its max level (10 at 2250 exp).
			var motor = (MotorData)parts.CreatePartsData(Dict("itemId", "i1", "partId", "m_001", "partType", "motor", "exp", 2250, "slot", new List<object>()));
			Assert.Equal((10, 13000f, 240f), (motor.level, motor.rpm, motor.torque));
			// A part made from its id alone is at level 1: rpm is 12000 here against 13000 at max
			// level.
			Assert.Equal(12000f, ((MotorData)parts.CreatePartsData("m_001")).rpm);

			// The mod materials of a rank-1 body's speed slot, with its mounted material counted first.
			var body = parts.CreatePartsData("sh_001");
			body.modMatId = "mat_01";
			var mats = parts.FindModMaterialList(body, ModSlotType.spd).Cast<Dictionary<string, object>>().ToList();
			// Each entry reads as "mat:qty", and the mounted mat_01 must come first.
			Assert.Equal(new[] { "mat_01:3", "mat_02:1" }, mats.Select(m => m["mat"] + ":" + m["qty"]));
			Assert.Equal(3f, parts.GetCarAbilityGrade(PartsDataManager.CarAbility.Torque, 800));

			// A car from the parts that a player holds; a part with a wrong checksum makes it not real.
			var car = parts.GetRaceCarData(Dict("name", "Mine", "carId", "c1", "motor", Dict("itemId", "i1", "partId", "m_002", "partType", "motor", "exp", 0, "slot", new List<object>())));
			Assert.True(car.real);
			Assert.Equal("m_002", car.partsDict[EditablePartTypeEnum.motor].partsId);
			// A part with no "sum" still counts as real (see above). A "sum" that doesn't match
			// the part's data makes the whole car not real.
			var forged = parts.GetRaceCarData(Dict("motor", Dict("itemId", "i1", "partId", "m_002", "partType", "motor", "exp", 9999, "slot", new List<object>(), "sum", "0")));
			Assert.False(forged.real);
		}

		[Fact]
		public void BattleDataParsersReadEachPartType()
		{
			Assert.True(game.Boot());
			var parts = GameDataManager.PartsDataManager;
			// The partType name comes from the part id, so each part is read by its own parser.
			PartsData Part(string id, int exp = 0, List<object> slot = null) =>
				parts.CreatePartsData(Dict("itemId", "x", "partId", id, "partType", Util.GetName(PartsDataManager.GetPartsTypeByPartId(id)), "exp", exp, "slot", slot ?? new List<object>()));

			// Body: weight eases to weight + weightAdj at max level (20 at 9500 exp); its mod slot reads the mod table.
			Assert.Equal(18f, Part("sh_002").weight);
			// A weight of 18 at level 1 eases to 15 at level 20.
			Assert.Equal(15f, Part("sh_002", 9500).weight);
			var body = (BodyData)Part("sh_001", 0, new List<object> { Dict("type", "spd", "count", 1, "subType", "SPD_TORQUE", "value", 0.5) });
			Assert.Equal((35f, 0.5f, "st_001"), (body.frontalArea, body.shapeCoefficient, body.sticker));
			Assert.Equal(ModAttributeType.engineTorque, body.modSlots[0].attributes[0].type);
			// The slot holds 0.5, but the attribute's value comes from the mod table, not from the
			// slot.
			Assert.Equal(4f, body.modSlots[0].attributes[0].value);

			var chassis = (ChassisData)Part("c_002");
			Assert.Equal((PartPosition.C, true, true, 600f), (chassis.motorPosition, chassis.doubleShaft, chassis.rearBumper, chassis.resistanceless));
			var gears = (GearsetData)Part("gr_002");
			Assert.Equal((3.5f, true), (gears.ratio, gears.doubleShaft));
			var wheel = (WheelData)Part("wh_002");
			Assert.Equal((12f, SizeType.S), (wheel.radius, wheel.size));
			var tire = (TireData)Part("tr_001");
			Assert.Equal((100f, 3f), (tire.resistance, tire.thickness));
			var battery = (BatteryData)Part("E0001");
			Assert.Equal((2000, 1.45f), (battery.capacity, battery.voltage[1]));
			var front = (FrontStayData)Part("stf_002");
			Assert.Equal((20f, SizeType.M, 1f, 2f), (front.downForce, front.size, front.brakeLevel, front.rollerAngle));
			Assert.Equal(PartsType.midstay, Part("stm_001").type);
			Assert.Equal(RollerHeight.LOW, ((RearStayData)Part("str_002")).rollerHeight);
			var roller = (RollerData)Part("rr_002");
			Assert.Equal((RollerType.DOUBLE, RollerHeight.HIGH, 150f), (roller.rollerType, roller.RollerHeight, roller.stabVal));
			Assert.Equal((40, 100, 20), (Part("rr_002").fodderExp, Part("rr_002").sellPrice, Part("rr_002").frag));
		}

		[Fact]
		public void RaceStaticFactorsComeFromRaceData()
		{
			Assert.True(game.Boot());
			var factors = GameDataManager.PartsDataManager.RaceStaticFactors;
			Assert.Equal((9.81f, 1.2f, 0.02f, 1.2f), (factors.GRAVITY, factors.AIR_DENSITY, factors.CRF, factors.CORNER_STAB_FACTOR));
			Assert.Equal((0.5f, 0.3f, 0.2f), (factors.STAB_SEGMENT_SAFE, factors.STAB_SEGMENT_NORMAL, factors.STAB_SEGMENT_DANGER));
			Assert.Equal((0f, 0.1f, 0.5f, 1f), (factors.STAB_FAIL_RATE_SAFE, factors.STAB_FAIL_RATE_NORMAL, factors.STAB_FAIL_RATE_DANGER, factors.STAB_FAIL_RATE_DEADLINE));
			Assert.Equal((1000, 1), (factors.STAB_DISPLAY_FACTOR, factors.EN_ST));
		}

		[Fact]
		public void PlayerDataManagerLevelsCarsAndParts()
		{
			Assert.True(game.Boot());
			var player = GameDataManager.PlayerDataManager;
			// Player levels: 0, 100, 300, 600 ... exp; the top level (20) has nothing more to gain.
			player.ExpToLevelData(450, out int level, out int exp, out int maxExp);
			// 450 exp is past the 300 that level 3 starts at. The next level needs 600, so the
			// values are 450 - 300 = 150 and 600 - 300 = 300.
			Assert.Equal((3, 150, 300), (level, exp, maxExp));
			player.ExpToLevelData(25000, out level, out exp, out maxExp);
			// Exp far past the top level gives level 20 with no progress and no next step.
			Assert.Equal((20, 0, 0), (level, exp, maxExp));

			// The player as the server sends it (the analytics service takes the player's id): the first starting pack's car,
			// each part an item of that car.
			Aether.SDK.Init();
			PlayerLoop.Frame();
			Dictionary<string, object> beginning = null;
			// The callback must have run before the next line reads it; otherwise beginning is
			// still null.
			GameDataManager.GetBeginningData(d => beginning = d);
			// This copies the car, so the edits below leave the beginning data as it came.
			var car = new Dictionary<string, object>((Dictionary<string, object>)((Dictionary<string, object>)((List<object>)beginning["startPack"])[0])["car"]);
			var items = new List<object>();
			// The keys are copied to a list first, because the loop writes to car while going
			// through them.
			foreach (var key in car.Keys.ToList())
				if (car[key] is Dictionary<string, object> part)
				{
					// Each part gets the item id it_<slot>, such as it_motor or it_frontroller,
					// and is tied to car_1.
					var item = new Dictionary<string, object>(part) { ["itemId"] = "it_" + key, ["carId"] = "car_1" };
					items.Add(item);
					car[key] = item;
				}
			car.Remove("powerups");
			car["carId"] = "car_1";
			string now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
			Dictionary<string, object> Ticket(int qty) => Dict("qty", qty, "max", qty, "interval", 600, "lastUpdate", now, "serverTime", now);
			player.SetStartingData(Dict(
				"info", Dict("playerId", "p1", "name", "Tester", "coins", 3000, "gems", 50, "giftPoints", 0, "exp", 450, "tutorialDone", true, "avatarId", "av_01", "carId", "car_1", "friendLimit", 10, "playDays", 1),
				"stamina", Dict("Stamina", Ticket(25), "EventKey", Ticket(3), "PVCTicket", Ticket(5)),
				"limits", Dict("car", 3, "roller", 40, "motor", 20),
				"materials", new List<object> { Dict("matId", "mat_01", "qty", 5) },
				"fragments", new List<object>(),
				"parts", items,
				"cars", new List<object> { car }));

			// The player level comes from the 450 exp in the info, which is level 3 by the table
			// above.
			Assert.Equal(3, player.PlayerLevel);
			Assert.Equal(new[] { "car_1" }, player.CarIdList());
			Assert.Equal(3, player.GetPartsList(PartsType.roller).Count);
			Assert.Equal(new[] { "it_motor" }, player.GetPartsList(PartsType.motor));
			Assert.True(player.IsPartInUse("it_frontroller"));
			// All three rollers are fitted on car_1, so none of them is free.
			Assert.Empty(player.GetFreeParts(PartsType.roller));
			Assert.Equal("sh_001", player.GetMainRaceCarData().partsDict[EditablePartTypeEnum.body].partsId);
			Assert.Equal(5, player.GetMaterialQty("mat_01"));
		}

		[Fact]
		public void StoreDataManagerKeepsTheDrawLists()
		{
			Assert.True(game.Boot());
			var store = GameDataManager.StoreDataManager;
			Assert.Equal(2000, Convert.ToInt32(((Dictionary<string, object>)store.GetCoinsData()["coins_s"])["coins"]));
			var drawList = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(game.Server.DataPath, "bundles", "gameData", "DrawList.json")));
			store.UpdataDarwDict(drawList);
			Assert.Equal(new[] { "draw_normal", "draw_gold" }, store.GetActiveDrawDatas().Keys);

			// An event switches a draw on and sets its flag.
			store.UpdateDrawActivation(Dict("eventId", "ev_draw", "eventData", Dict("drawevent_id", "draw_event", "active", true, "flag", "Sale", "ups", "x6")));
			// draw_event was not among the two active draws before the event.
			Assert.Contains("draw_event", store.GetActiveDrawDatas().Keys);
			Assert.Equal("Sale", ((Dictionary<string, object>)store.GetDrawData("draw_event")["config"])["flag"]);
			Assert.Equal("ev_draw", store.GetDrawEvent("draw_event")["eventId"]);
		}

		[Fact]
		public void StageDataManagerGivesStagesTracksEnemiesAndPvpData()
		{
			Assert.True(game.Boot());
			var stages = GameDataManager.StageDataManager;
			Assert.Equal(5, stages.GetStoryData().Count);
			// MiniJSON reads whole numbers as long. A boxed 3 (int) would not equal the value.
			Assert.Equal(3L, ((Dictionary<string, object>)stages.GetStoryStage("a1s2")["trackData"])["laps"]);
			Assert.Equal("a1", StageDataManager.GetActByStageId("a1s3"));
			Assert.True(stages.HasDialog("a0s1"));

			// a1s2 is active only with a1s1 as its prerequisite. a1s3 isn't listed, so it stays
			// inactive.
			stages.UpdateStageActivation(Dict("eventId", "story", "type", "story", "stages", new List<object> { Dict("stageId", "a1s1"), Dict("stageId", "a1s2", "prereqId", "a1s1") }));
			Assert.True(stages.IsStageActived("a1s2"));
			Assert.False(stages.IsStageActived("a1s3"));
			Assert.Equal(1, stages.GetStageActivationData("a1s2")["level"]);

			var enemy = stages.GetEnemyRaceCarData("en_003");
			Assert.Equal("m_002", enemy.partsDict[EditablePartTypeEnum.motor].partsId);
			Assert.Equal(9, enemy.partsDict[EditablePartTypeEnum.motor].level);
			Assert.Equal("Rookie Ray", stages.GetEnemyInfo("en_001")["name"]);
			Assert.True(((Dictionary<string, object>)stages.GetPvpData()["stages"]).ContainsKey("pvp_001"));
		}

		[Fact]
		public void PvpDataManagerGivesBadgesAndTickets()
		{
			Assert.True(game.Boot());
			var pvp = GameDataManager.PvpDataManager;
			Assert.Equal(3600, pvp.TicketTime);
			// Each rank entry is read by its type: points, percent or rank. Each has its own lo
			// and hi, and the percent entry goes from 10 down to 0.
			pvp.UpdatePvpActivation(Dict("eventId", "pvp_ev", "eventData", Dict("stageId", "pvp_001", "numRaces", 5, "teamRanks", new List<object>(),
				"ranks", new List<object> {
					Dict("type", "points", "lo", 1, "hi", 1000, "name", "p4001_99999"),
					Dict("type", "percent", "lo", 10, "hi", 0, "name", "p11_20"),
					Dict("type", "rank", "lo", 1, "hi", 1, "name", "p1") })));
			Assert.Equal(5, pvp.TicketRound);
			Assert.Equal("tk_002", pvp.GetCurrentPvpStageData()["track_id"]);
			Assert.Equal(PvpDataManager.PVP_Badge.p1, pvp.GetPvpBadge(1, 200, 500));
			Assert.Equal(PvpDataManager.PVP_Badge.p11_20, pvp.GetPvpBadge(15, 200, 500));
			Assert.Equal(PvpDataManager.PVP_Badge.p4001_99999, pvp.GetPvpBadge(150, 200, 500));
			// With 0 as the last argument, no badge is given, even for the values that gave
			// p4001_99999 above.
			Assert.Equal(PvpDataManager.PVP_Badge.nothing, pvp.GetPvpBadge(150, 200, 0));

			// A ticket started ten minutes ago still holds: the game keeps it for the hour without asking the server.
			pvp.SetTicketRecord("pvp_ev", Dict("startTime", DateTime.UtcNow.AddMinutes(-10).ToString("yyyy-MM-dd HH:mm:ss"), "racesLeft", 4));
			// The start time is written without milliseconds, unlike the stamina times above.
			Dictionary<string, object> record = null;
			pvp.GetTicketRecord("pvp_ev", (ok, r) => record = r);
			Assert.Equal(4, record["racesLeft"]);
			Assert.True(pvp.HasPvpTicketRecord);
			pvp.RemoveTicketRecord("pvp_ev");
			Assert.False(pvp.HasPvpTicketRecord);
		}
	}
}

// The garage. The rules the jobs rest on (CarRoomController's part rules, CarSpecs' stats, ModelCar's
// linked parts and mount rules, CarManager's car building) on the shipped data; the inventory pages through the page
// machine; and the garage's work through CustomizationAPIHandler and the server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class GarageTests : EngineTest
	{
		/// <summary>
		/// xUnit makes a new instance for every test, so each test has its own server, data folder
		/// and prefs.
		/// </summary>
		readonly GameRun game = new GameRun();

		/// <summary>
		/// The engine is torn down first, then the run's server and folder.
		/// </summary>
		public override void Dispose() { base.Dispose(); game.Dispose(); }

		static PlayerDataManager Player { get { return GameDataManager.PlayerDataManager; } }

		// Boots the game to its title page and signs in a player of the server's with the start pack's car, the extra
		// parts named and what "more" gives them, by the stored credential (PlayerAPIHandler.Login, as the title's start does).
		void SignIn(string pack, params string[] extraParts) { SignIn(pack, null, extraParts); }

		void SignIn(string pack, Action<GameServer.Server, string> more, params string[] extraParts)
		{
			// The player is added only once the title page shows, after the boot has loaded the
			// game data.
			Assert.True(game.Boot());
			Assert.True(Wait(() => MainUIController.Instance != null && MainUIController.Instance.UIFsm != null && MainUIController.Instance.UIFsm.ActiveStateName == "Title"));
			var player = game.Server.AddPlayer("Tester", "av_01", pack);
			foreach (var partId in extraParts) game.Server.GivePart(player.Id, partId);
			if (more != null) more(game.Server, player.Id);
			// Login reads the credential stored here, as it does at the title's start.
			GameLocalSaveManager.SetPlayerCredential(player.Id, player.Secret);
			bool? signedIn = null;
			PlayerAPIHandler.Login(ok => signedIn = ok);
			// A refused sign-in fails here, not in some later step.
			Assert.True(Wait(() => signedIn != null) && signedIn == true);
			// This is the server's own dictionary for the player, so later changes made on the
			// server can be read through it.
			state = game.Server.PlayerStates[player.Id];
		}

		// A player past the tutorial, whose daily bonus is taken today.
		static void Returning(GameServer.Server srv, string p) { srv.Players[p].Info["tutorialDone"] = true; srv.Players[p].RedeemedDays = srv.Players[p].BonusDays; }

		// To the main page as the title's start goes there (the pre-main loading sets up the menus and the car room).
		static void ReachMain()
		{
			var ui = MainUIController.Instance;
			// The current TOS_VERSION is stored on the device, so the title's start goes straight
			// on to the main page.
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			ui.GetPanelView(MainUIController.PanelViewID.Title).ButtonList[0].onClick.Invoke();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "Main" && ui.GetPanelView(MainUIController.PanelViewID.Main) != null
				&& ui.GetPanelView(MainUIController.PanelViewID.Main).IsPanelShown && !ui.GetPanelView(MainUIController.PanelViewID.Main).IsPlayingEnterPanelAnimation));
			// Two seconds let the main page's messages start coming in before they are put away.
			PlayerLoop.RunSeconds(2f);
			GameRun.PutAwayHomeScreenMessages();
		}

		// The signed-in player's state on the server.
		Dictionary<string, object> state;

		// The player bar as PreMainLoading sets it, which the player's coins and gems are shown on.
		static PlayerInfoBar StartUI()
		{
			var bar = (PlayerInfoBar)MainUIController.Instance.AddPanelView(MainUIController.PanelViewID.PlayerInfo);
			MainUIController.MenuPair.SetPlayerInfo(bar);
			// Two frames let the bar take the player's values.
			PlayerLoop.RunFrames(2);
			return bar;
		}

		// The resources the boot loads (the parts' resource table; icons, meshes and mount points are installed).
		static void LoadResources() { Assert.True(Wait(() => ResourcesManager.IsInitialized)); }

		/// <summary>
		/// The first of the player's item ids for that part id. First throws if the player has
		/// none.
		/// </summary>
		static string ItemOf(string partId) { return Player.GetPartsList().First(id => Player.GetPartsData(id).partsId == partId); }
		static List<string> ItemsOf(string partId) { return Player.GetPartsList().Where(id => Player.GetPartsData(id).partsId == partId).ToList(); }
		static Dictionary<string, string> MainCar() { return Player.CarDataDict[Player.MainCarId]; }

		static bool Wait(Func<bool> done) { return GameRun.RunUntil(done); }

		[Fact]
		public void CarRoomControllerRulesSayWhichPartsFitAndWhatIsMissing()
		{
			SignIn("pack_a", "m_002", "gr_002", "c_002", "str_002", "rr_002");
			var car = MainCar();
			Assert.True(CarRoomController.CheckIsCarRaceable(car));
			Assert.Empty(CarRoomController.GetMissingCoreParts(car));
			Assert.Equal(PartsType.roller, CarRoomController.ConvertEditablePartTypeNameToPartType(EditablePartTypeEnum.midroller));
			Assert.Equal(PartsType.gearset, CarRoomController.ConvertEditablePartTypeNameToPartType(EditablePartTypeEnum.gearset));
			Assert.Equal(PartsID.FLWheel, CarRoomController.ConvertEditablePartTypeNameToLookablePartID(EditablePartTypeEnum.wheel));
			Assert.Equal(PartsID.RLRoller, CarRoomController.ConvertEditablePartTypeNameToLookablePartID(EditablePartTypeEnum.rearroller));

			// The start car's chassis (c_001) is single-shaft, without a rear bumper.
			string hint;
			// c_001 is single-shaft: m_001 fits it and the double-shaft m_002 does not.
			Assert.True(CarRoomController.CheckPartEquiptable(Player.GetPartsData(ItemOf("m_001")), car, out hint));
			Assert.False(CarRoomController.CheckPartEquiptable(Player.GetPartsData(ItemOf("m_002")), car, out hint));
			Assert.Contains("does not fit the shaft type of your Chassis", hint);
			Assert.False(CarRoomController.CheckPartEquiptable(Player.GetPartsData(ItemOf("gr_002")), car, out hint));
			Assert.False(CarRoomController.CheckPartEquiptable(Player.GetPartsData(ItemOf("str_002")), car, out hint));
			Assert.Contains("Your Chassis has no place for a Rear stay", hint);
			Assert.True(CarRoomController.CheckPartEquiptable(Player.GetPartsData(ItemOf("rr_002")), car, out hint));
			Dictionary<int, string> locked;
			CarRoomController.RetrieveUneditablePartType(car, out locked);
			// On c_001 the rear stay and rear roller can't be edited, since there is nowhere to
			// put them.
			Assert.Equal(new[] { (int)EditablePartTypeEnum.rearstay, (int)EditablePartTypeEnum.rearroller }, locked.Keys.OrderBy(k => k));

			// A double-shaft chassis with a rear bumper takes the double-shaft motor and the rear stay.
			var other = new Dictionary<string, string>(car);
			// A copy, so the car used below keeps its c_001.
			other["chassis"] = ItemOf("c_002");
			Assert.True(CarRoomController.CheckPartEquiptable(Player.GetPartsData(ItemOf("m_002")), other, out hint));
			Assert.True(CarRoomController.CheckPartEquiptable(Player.GetPartsData(ItemOf("str_002")), other, out hint));
			CarRoomController.RetrieveUneditablePartType(other, out locked);
			Assert.Empty(locked);

			// Taking the chassis off takes the motor and gearset with it; the missing parts are named.
			var ripple = new List<EditablePartTypeEnum>();
			// The part itself comes first, then its linked parts. The ref list is appended to, so
			// it is cleared before the next call.
			CarRoomController.TypeUnmountRippleResult(car, EditablePartTypeEnum.chassis, ref ripple);
			Assert.Equal(new[] { EditablePartTypeEnum.chassis, EditablePartTypeEnum.motor, EditablePartTypeEnum.gearset }, ripple);
			ripple.Clear();
			CarRoomController.TypeUnmountRippleResult(car, EditablePartTypeEnum.midstay, ref ripple);
			Assert.Equal(new[] { EditablePartTypeEnum.midstay, EditablePartTypeEnum.midroller }, ripple);
			var stripped = new Dictionary<string, string>(car);
			// Nulls the chassis and its linked motor and gearset; the body and the other parts
			// stay.
			CarRoomController.UnmountCarDataParts(stripped, EditablePartTypeEnum.chassis);
			Assert.True(stripped["chassis"] == null && stripped["motor"] == null && stripped["gearset"] == null && stripped["body"] != null);
			Assert.False(CarRoomController.CheckIsCarRaceable(stripped));
			// Four core parts are missing, one of them named as a choice with " or ".
			Assert.Equal(4, CarRoomController.GetMissingCoreParts(stripped).Count);
			Assert.Contains(CarRoomController.GetMissingCoreParts(stripped), m => m.Contains(" or "));
			CarRoomController.RetrieveUneditablePartType(stripped, out locked);
			// Without a chassis, the motor can't be edited either.
			Assert.Contains((int)EditablePartTypeEnum.motor, locked.Keys);
			// Without a rear bumper, the mid roller is a core part.
			var noMid = new Dictionary<string, string>(car);
			noMid["midroller"] = null;
			Assert.Single(CarRoomController.GetMissingCoreParts(noMid));

			// A new car takes the first free part of each type that fits; with a part type missing, none.
			var fresh = CarRoomController.CreateNewCarRandomData(true);
			// No spare body was given, and the start car uses its own, so the new car gets no
			// body.
			Assert.Null(fresh["body"]);
			Assert.True(CarRoomController.CreateNewCarWithNoParts().All(p => p.Value == string.Empty));
			var partial = CarRoomController.CreateNewCarRandomData(false);
			// The free c_002 is double-shaft, so the free m_002 fits it. The free rr_002 takes the
			// front roller.
			Assert.Equal(ItemOf("m_002"), partial["motor"]);
			Assert.Equal(ItemOf("rr_002"), partial["frontroller"]);
		}

		[Fact]
		public void CarSpecsComeFromThePartsAndTheirMods()
		{
			SignIn("pack_a");
			var factors = GameDataManager.PartsDataManager.RaceStaticFactors;
			var data = Player.GetRaceCarData(Player.MainCarId);
			var specs = new CarSpecs(data, factors);

			// m_001: 200 torque, 12000 rpm; gr_001: ratio 4.2; wheel radius (wheel + tire thickness) in metres.
			var wheel = (WheelData)data.partsDict[EditablePartTypeEnum.wheel];
			var tire = (TireData)data.partsDict[EditablePartTypeEnum.tire];
			Assert.Equal(200f, specs.engineTorque);
			// The 12000 rpm is held in tens of thousands: 1.2.
			Assert.Equal(1.2f, specs.engineRpm, 4);
			Assert.Equal(4.2f, specs.gearRatio);
			// Wheel radius plus tire thickness, from millimetres to metres.
			Assert.Equal((wheel.radius + tire.thickness) / 1000f, specs.wheelRadius, 5);
			float weight = data.partsDict.Values.Sum(p => p.weight);
			Assert.Equal(weight, specs.CarWeight(), 3);
			// radius × 12000 rpm ÷ 4.2 × 0.10472 (rad/s per rpm) × 3.6 (m/s to km/h), rounded to
			// two decimals.
			Assert.Equal(Mathf.Round(specs.wheelRadius * 1.2f * 10000f / 4.2f * 0.10472f * 3.6f * 100f) / 100f, specs.CarSpeed());
			var body = (BodyData)data.partsDict[EditablePartTypeEnum.body];
			// 0.5 × shape coefficient × frontal area ÷ 10000.
			Assert.Equal(0.5f * body.shapeCoefficient * body.frontalArea / 10000f, specs.airFactor, 6);

			// A speed mod on the body adds its torque percent; a best roll adds the mod's full value.
			var bodyPart = Player.GetPlayerPart(MainCar()["body"]);
			bodyPart["slot"] = new List<object> { new Dictionary<string, object> { { "type", "spd" }, { "count", 1 }, { "subType", "SPD_TORQUE" }, { "value", 0.5 } } };
			data.partsDict[EditablePartTypeEnum.body] = GameDataManager.PartsDataManager.CreatePartsData(bodyPart);
			// A value of 0.5 adds 4 % torque, so 200 becomes 208.
			Assert.Equal(200f * 1.04f, new CarSpecs(data, factors).engineTorque, 3);
			bodyPart["slot"] = new List<object> { new Dictionary<string, object> { { "type", "spd" }, { "count", 1 }, { "subType", "SPD_TORQUE" }, { "value", 2 } } };
			data.partsDict[EditablePartTypeEnum.body] = GameDataManager.PartsDataManager.CreatePartsData(bodyPart);
			// A value of 2 adds 8 %: 216.
			Assert.Equal(200f * 1.08f, new CarSpecs(data, factors).engineTorque, 3);

			// A higher-level motor is stronger; a car without gears doesn't move.
			var motorPart = Player.GetPlayerPart(MainCar()["motor"]);
			// 2250 exp puts the motor above level 1.
			motorPart["exp"] = 2250;
			data.partsDict[EditablePartTypeEnum.motor] = GameDataManager.PartsDataManager.CreatePartsData(motorPart);
			Assert.True(new CarSpecs(data, factors).CarDriveForce() > specs.CarDriveForce());
			data.partsDict.Remove(EditablePartTypeEnum.gearset);
			// With no gearset there is no ratio to drive through, and the speed is 0.
			Assert.Equal(0f, new CarSpecs(data, factors).CarSpeed());
		}

		[Fact]
		public void ModelCarLinksThePartsThatComeOffTogether()
		{
			// Linked parts come in this order: motor, then gearset.
			Assert.Equal(new[] { EditablePartTypeEnum.motor, EditablePartTypeEnum.gearset }, ModelCar.GetLinkedPartsType(EditablePartTypeEnum.chassis));
			Assert.Equal(new[] { EditablePartTypeEnum.midroller }, ModelCar.GetLinkedPartsType(EditablePartTypeEnum.midstay));
			Assert.Empty(ModelCar.GetLinkedPartsType(EditablePartTypeEnum.body));
			Assert.Empty(ModelCar.GetLinkedPartsType(EditablePartTypeEnum.rearstay));
		}

		[Fact]
		public void ModelCarMountsOnlyThePartsItsChassisAndStaysTake()
		{
			Assert.True(game.Boot());
			var table = GameDataManager.PartsDataManager;
			var car = UnityEngine.Object.Instantiate(Resources.Load<ModelCar>("Prefabs/Race/ModelCar"));
			// One frame lets the new car set itself up before parts are fitted.
			PlayerLoop.Frame();
			var unmounted = new List<EditablePartTypeEnum>();
			// Records each part type the car reports as taken off, in order.
			car.onPartsUnmounted += t => unmounted.Add(t);
			// A part's 3D resource as ResourcesManager hands it over: its material and its mount points.
			void Fit(PartsType type, PartsID id, string partId) =>
				car.SetParts(type, id, new Parts3DRes { mat = new Material(Shader.Find("Standard")), color = Color.white, refPos = new Vector3[23], refRot = new Vector3[23] }, table.GetPartsDict(partId));

			Fit(PartsType.motor, PartsID.Motor, "m_001");
			Assert.False(car.IsPartsMounted(PartsID.Motor));   // no chassis yet
			Fit(PartsType.chassis, PartsID.Chassis, "c_001");  // single shaft, no rear bumper: the rear stay and its rollers come off
			// The rollers come off before the stay that holds them.
			Assert.Equal(new[] { EditablePartTypeEnum.rearroller, EditablePartTypeEnum.rearstay }, unmounted);
			Fit(PartsType.motor, PartsID.Motor, "m_001");
			Fit(PartsType.gearset, PartsID.Gearset, "gr_001");
			Assert.True(car.IsPartsMounted(PartsID.Motor) && car.IsPartsMounted(PartsID.Gearset));
			Fit(PartsType.motor, PartsID.Motor, "m_002");      // double shaft
			// The double-shaft motor doesn't fit c_001, so the car holds no motor now.
			Assert.False(car.IsPartsMounted(PartsID.Motor));
			Fit(PartsType.rearstay, PartsID.RearStay, "str_001");
			// c_001 has no rear bumper, so the rear stay isn't mounted.
			Assert.False(car.IsPartsMounted(PartsID.RearStay));
			Fit(PartsType.roller, PartsID.MLRoller, "rr_001");
			Assert.False(car.IsPartsMounted(PartsID.MLRoller));  // no mid stay yet
			Fit(PartsType.midstay, PartsID.MidStay, "stm_001");
			Fit(PartsType.roller, PartsID.MLRoller, "rr_001");
			Assert.True(car.IsPartsMounted(PartsID.MLRoller));
			// On c_001 the rear stay still can't be mounted.
			Assert.False(car.CheckIfPartsCanMount(EditablePartTypeEnum.rearstay));

			// A double-shaft chassis with a rear bumper takes the single-shaft gearset off, and the rear stay then fits.
			unmounted.Clear();
			Fit(PartsType.chassis, PartsID.Chassis, "c_002");
			// Only the gearset comes off. The double-shaft motor m_002 was refused earlier and
			// isn't on the car.
			Assert.Equal(new[] { EditablePartTypeEnum.gearset }, unmounted);
			Assert.True(car.CheckIfPartsCanMount(EditablePartTypeEnum.rearstay));
			Fit(PartsType.rearstay, PartsID.RearStay, "str_002");
			Fit(PartsType.motor, PartsID.Motor, "m_002");
			Assert.True(car.IsPartsMounted(PartsID.RearStay) && car.IsPartsMounted(PartsID.Motor));

			// Taking the chassis or the mid stay off takes their linked parts with them.
			unmounted.Clear();
			car.UnmountParts(EditablePartTypeEnum.midstay);
			car.UnmountParts(EditablePartTypeEnum.chassis);
			// Each part's linked parts are reported before the part itself.
			// TypeUnmountRippleResult lists them the other way round.
			Assert.Equal(new[] { EditablePartTypeEnum.midroller, EditablePartTypeEnum.midstay, EditablePartTypeEnum.motor, EditablePartTypeEnum.gearset, EditablePartTypeEnum.chassis }, unmounted);
			Assert.False(car.IsPartsMounted(PartsID.MLRoller) || car.IsPartsMounted(PartsID.Motor) || car.IsPartsMounted(PartsID.Chassis));
			// The rear stay isn't linked to the chassis, so it stays on.
			Assert.True(car.IsPartsMounted(PartsID.RearStay));
		}

		[Fact]
		public void CarManagerBuildsThePlayersCarFromItsParts()
		{
			SignIn("pack_a");
			LoadResources();
			var car = CarRoomController.Instance.CreateModelCar();
			string built = null;
			CarManager.SetupPlayerCar(car, Player.MainCarId, name => built = name);
			// SetupPlayerCar finishes later and passes the car's name to the callback.
			Assert.True(Wait(() => built != null));

			Assert.Equal("Blue Comet", built);
			var parts = MainCar();
			foreach (var id in new[] { PartsID.Body, PartsID.Chassis, PartsID.Motor, PartsID.Gearset, PartsID.FLWheel, PartsID.BRWheel, PartsID.FLTire, PartsID.BRTire,
				PartsID.FrontStay, PartsID.MidStay, PartsID.FLRoller, PartsID.FRRoller, PartsID.MLRoller, PartsID.MRRoller })
				Assert.True(car.IsPartsMounted(id), id + " is mounted");
			Assert.Equal("sh_001", car.GetPart(PartsID.Body).PartsMesh.name);
			Assert.Equal("m_001", car.GetPart(PartsID.Motor).PartsMesh.name);
			// The start car's chassis has no rear bumper: its rear stay and rear rollers stay off.
			Assert.False(car.IsPartsMounted(PartsID.RearStay) || car.IsPartsMounted(PartsID.RLRoller));
			// Wheels sit where the chassis places them; the front rollers where the front stay does.
			Assert.Equal(new Vector3(-0.04f, 0f, 0.05f), car.GetPart(PartsID.FLWheel).CacheTransform.localPosition);
			// The roller's place is checked within a tolerance rather than exactly.
			Assert.True(Vector3.Distance(new Vector3(0.05f, 0f, 0.09f), car.GetPart(PartsID.FRRoller).CacheTransform.localPosition) < 1e-5f);
			// The start car's body is painted red.
			Assert.Equal(Color.red, car.GetPart(PartsID.Body).GetComponent<MeshRenderer>().materials[0].color);
			Assert.Equal(parts["body"], Player.GetRaceCarData(Player.MainCarId).partsDict[EditablePartTypeEnum.body].id);
		}

		static T Shown<T>(MainUIController.PanelViewID id) where T : UIPanelView
		{
			T view = null;
			Assert.True(Wait(() => (view = MainUIController.Instance.GetPanelView(id) as T) != null && view.IsPanelShown), id + " shows");
			// Five frames let the shown panel fill its contents.
			PlayerLoop.RunFrames(5);
			return view;
		}

		/// <summary>
		/// Only active cells count; the view also holds inactive ones.
		/// </summary>
		static List<PartItemCell> Cells(UIPanelView view) { return view.GetComponentsInChildren<PartItemCell>(true).Where(c => c.gameObject.activeSelf).ToList(); }

		[Fact]
		public void InventoryListsThePartsMaterialsAndFragmentsAndMakesAPartFromFragments()
		{
			SignIn("pack_a", (srv, p) => { srv.GiveMaterials(p, "mat_02", 4); srv.GiveFragments(p, "m_002", 25); srv.GiveFragments(p, "sh_003", 5); Returning(srv, p); }, "m_002", "rr_002");
			LoadResources();
			var ui = MainUIController.Instance;
			ReachMain();
			var parts = OpenInventory();
			Assert.Equal("InventoryParts", ui.UIFsm.ActiveStateName);
			Assert.Equal(Player.GetPartsList().Count, Cells(parts).Count);

			var group = Shown<InventoryGroupPanel>(MainUIController.PanelViewID.InventoryGroup);
			void Tab(string name) { group.transform.Find("Body/Tabs/" + name).GetComponent<Button>().onClick.Invoke(); }

			// Sorted by type; the order button reverses it.
			List<PartsType> Types() => Cells(parts).Select(c => PartsDataManager.GetPartsTypeByPartId(c.IconImage.sprite.name)).ToList();
			var byType = Types();
			// The list starts sorted by part type, in ascending order.
			Assert.Equal(byType.OrderBy(t => t).ToList(), byType);
			group.transform.Find("Body/Filters/Order").GetComponent<Button>().onClick.Invoke();
			PlayerLoop.RunFrames(5);
			Assert.Equal(byType.AsEnumerable().Reverse().ToList(), Types());
			// Leaving the inventory (the back button) saves the order on the device; it is there on the way back.
			GameRun.TapBack();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "Main"));
			// The order is stored on the device under PartsFilter.
			Assert.True(Convert.ToBoolean(GameLocalSaveManager.GetPlayerLocalUIData(GameLocalSaveManager.LocalUIDataKey.PartsFilter)["OrderReversed"]));
			PlayerLoop.RunSeconds(2f);
			GameRun.PutAwayHomeScreenMessages();
			parts = OpenInventory();
			group = Shown<InventoryGroupPanel>(MainUIController.PanelViewID.InventoryGroup);
			Assert.Equal(byType.AsEnumerable().Reverse().ToList(), Types());
			// The filter: a part type tapped on its popup, then back, lists that type's parts only.
			group.transform.Find("Body/Filters/Filter").GetComponent<Button>().onClick.Invoke();
			var filter = Shown<PartSortAndTypeFilterPopPanel>(MainUIController.PanelViewID.PartSortAndTypeFilterPopPanel);
			filter.transform.Find("Body/Types/motor").GetComponent<Button>().onClick.Invoke();
			GameRun.TapBack();
			Assert.True(Wait(() => ui.GetPanelView(MainUIController.PanelViewID.PartSortAndTypeFilterPopPanel) == null));
			PlayerLoop.RunFrames(5);
			// The filter leaves the start car's m_001 and the given m_002.
			Assert.Equal(new[] { PartsType.motor, PartsType.motor }, Types());
			Tab("Material");
			var materials = Shown<InventoryMaterialPanel>(MainUIController.PanelViewID.InventoryMaterial);
			Assert.Equal("InventoryMaterial", ui.UIFsm.ActiveStateName);
			// The pack's 5 mat_01 come first, then the 4 mat_02 given.
			Assert.Equal(new[] { "5", "4" }, Cells(materials).Select(c => c.Text));

			// A material's detail: its quantity, sale value and the parts it comes from; two of them sold.
			int coins = Player.GetCurrency(StoreDataManager.Currency.coins);
			Cells(materials)[0].Button.onClick.Invoke();
			MaterialDetailPopup detail = null;
			Assert.True(Wait(() => (detail = PopupController.GetCurrentTopPupup() as MaterialDetailPopup) != null));
			PlayerLoop.RunFrames(5);
			string Value(string path) => detail.transform.Find(path).GetComponent<Text>().text;
			// The price shown is for the amount chosen: one unit is 20 coins.
			Assert.Equal(("5", "20"), (Value("Qty"), Value("Price")));
			// One decomposition row for each part that mat_01 comes from.
			Assert.Equal(((List<object>)((Dictionary<string, object>)GameDataManager.PartsDataManager.GetMaterialData("mat_01")["source"])["parts"]).Count, detail.transform.Find("Decompositions/Content").childCount);
			var amount = detail.transform.Find("AmountInput").GetComponent<InputField>();
			amount.text = "2";
			// Setting text doesn't fire onEndEdit, so it is fired here as the end of editing would
			// fire it. Two units make the price 40.
			amount.onEndEdit.Invoke("2");
			Assert.Equal("40", Value("Price"));
			detail.transform.Find("Sell").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => Player.GetMaterialQty("mat_01") == 3));
			PlayerLoop.RunFrames(5);
			Assert.Equal("3", Value("Qty"));
			Assert.Equal(coins + 40, Player.GetCurrency(StoreDataManager.Currency.coins));
			Assert.Equal(new[] { "3", "4" }, Cells(materials).Select(c => c.Text));
			detail.transform.Find("Buttons/Close").GetComponent<Button>().onClick.Invoke();
			PlayerLoop.RunFrames(10);

			Tab("Fragment");
			var fragments = Shown<InventoryFragmentPanel>(MainUIController.PanelViewID.InventoryFragment);
			// A count short of what is needed (5 of 30) is shown in red.
			Assert.Equal(new[] { "25/20", "<color=#ff0000>5</color>/30" }, Cells(fragments).Select(c => c.Text));

			// 20 of the 25 motor fragments make a motor: the part's popup, its Ok, the server, and the part shown got.
			int partsBefore = Player.GetPartsList().Count;
			Cells(fragments)[0].Button.onClick.Invoke();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is PartDataPopup));
			PlayerLoop.RunFrames(5);
			var popup = PopupController.GetCurrentTopPupup();
			Assert.True(popup.InternalButtonAry[(int)AdvancePopup.e_InternalButton.Ok].Btn.interactable);
			popup.transform.Find("Buttons/No").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is ItemListPopup));
			Assert.Equal("<color=#ff0000>5</color>/20", Cells(fragments)[0].Text);
			Assert.Equal(partsBefore + 1, Player.GetPartsList().Count);
			// 25 − 20 = 5 fragments are left.
			Assert.Equal(5, Player.GetFragmentsCount("m_002"));
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/No").GetComponent<Button>().onClick.Invoke();
			PlayerLoop.RunFrames(10);

			// 5 of the body's 30: its popup's Ok is off.
			Cells(fragments)[1].Button.onClick.Invoke();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is PartDataPopup));
			Assert.False(PopupController.GetCurrentTopPupup().InternalButtonAry[(int)AdvancePopup.e_InternalButton.Ok].Btn.interactable);

		}

		[Fact]
		public void InventoryPartsAreSoldAndDecomposedAndALockedOrFittedPartIsNotTaken()
		{
			SignIn("pack_a", Returning, "rr_002", "sh_002", "m_002");
			LoadResources();
			ReachMain();
			var parts = OpenInventory();
			PartItemCell CellOf(string partId) => Cells(parts).First(c => c.IconImage.sprite.name == partId);
			Button Action(string name) => parts.transform.Find("Body/Actions/" + name).GetComponent<Button>();
			string PopupText() => string.Join("|", PopupController.GetCurrentTopPupup().GetComponentsInChildren<Text>(true).Select(t => t.text));

			// A part on a car, and a part locked (as the part detail's lock keeps it on the device), are not taken.
			CellOf("c_001").Button.onClick.Invoke();
			Assert.True(Wait(() => PopupController.IsShowingPopup));
			// The start car's chassis is on a car, so the popup says it is in use.
			Assert.Contains(Twitchy.Localization.TwitchyDynamicLocalizer.Get("PARTS_IN_USE"), PopupText());
			PopupController.GetCurrentTopPupup().BackButtonClose();
			// The lock is kept on the device by item id.
			GameLocalSaveManager.AddLockedPart(ItemOf("m_002"));
			CellOf("m_002").Button.onClick.Invoke();
			Assert.True(Wait(() => PopupController.IsShowingPopup && PopupText().Contains(Twitchy.Localization.TwitchyDynamicLocalizer.Get("PARTS_LOCKED"))));
			PopupController.GetCurrentTopPupup().BackButtonClose();
			PlayerLoop.RunFrames(10);
			// With no part picked that can be sold, Sell is off.
			Assert.False(Action("Sell").interactable);

			// The free roller sold: its price in coins.
			int coins = Player.GetCurrency(StoreDataManager.Currency.coins);
			CellOf("rr_002").Button.onClick.Invoke();
			Assert.True(Action("Sell").interactable);
			Action("Sell").onClick.Invoke();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is ConfirmPopup));
			PlayerLoop.RunFrames(5);
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ItemsOf("rr_002").Count == 0));
			// rr_002 sells for 100 coins.
			Assert.Equal(coins + 100, Player.GetCurrency(StoreDataManager.Currency.coins));
			PlayerLoop.RunFrames(10);
			Assert.DoesNotContain(Cells(parts), c => c.IconImage.sprite.name == "rr_002");

			// The free body decomposed into its material.
			int mats = Player.GetMaterialQty("mat_01");
			CellOf("sh_002").Button.onClick.Invoke();
			Action("Dismantle").onClick.Invoke();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is ConfirmPopup));
			PlayerLoop.RunFrames(5);
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ItemsOf("sh_002").Count == 0));
			// sh_002 decomposes into one mat_01.
			Assert.Equal(mats + 1, Player.GetMaterialQty("mat_01"));
		}

		// The inventory, as the car page's menu option opens it (the menu's car button, then its option button).
		static InventoryPartsPanel OpenInventory()
		{
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CAR);
			Shown<CarSelect3DWorldPanel>(MainUIController.PanelViewID.CarSelect3DWorld);
			MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.ShortcutMenu).transform.Find("OptionButton").GetComponent<Button>().onClick.Invoke();
			return Shown<InventoryPartsPanel>(MainUIController.PanelViewID.InventoryPart);
		}

		// The car's pages from the main page (the menu's car button): the 3D car select's Edit, the car's page and its Edit, to the part types.
		static void EditMainCar()
		{
			var ui = MainUIController.Instance;
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CAR);
			var world = Shown<CarSelect3DWorldPanel>(MainUIController.PanelViewID.CarSelect3DWorld);
			PlayerLoop.RunSeconds(1f);
			world.transform.Find("Body/Buttons/Edit").GetComponent<Button>().onClick.Invoke();
			var car = Shown<CarDetailPanel>(MainUIController.PanelViewID.CarDetail);
			PlayerLoop.RunSeconds(1f);
			car.transform.Find("Body/Buttons/Edit").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "TypeSelect"));
		}

		// From the part types (or a type's part list, backed out of): the type, the part tapped, its Modify, to its detail.
		static PartDetailPanel OpenDetail(EditablePartTypeEnum type, string itemId)
		{
			var ui = MainUIController.Instance;
			// A part list is backed out of first. A second's wait comes before the back, as at
			// every other page step.
			if (ui.UIFsm.ActiveStateName == "PartSelect") { PlayerLoop.RunSeconds(1f); GameRun.TapBack(); }
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "TypeSelect"));
			var types = Shown<TypeSelectPanel>(MainUIController.PanelViewID.TypeSelect);
			PlayerLoop.RunSeconds(1f);
			GameRun.TapListItem(types, (int)type);
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "PartSelect"));
			var parts = Shown<PartSelectPanel>(MainUIController.PanelViewID.PartSelect);
			Assert.True(Wait(() => parts.GetPartCell(itemId) != null));
			parts.GetPartCell(itemId).GetComponent<Button>().onClick.Invoke();
			PlayerLoop.RunFrames(5);
			parts.transform.Find("Body/Buttons/Modify").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "PartDetail"));
			return Shown<PartDetailPanel>(MainUIController.PanelViewID.PartDetail);
		}

		[Fact]
		public void APartsDetailLocksUpgradesSellsAndDecomposesIt()
		{
			// A player with 150 coins past the tutorial, whose daily bonus is taken today.
			SignIn("pack_a", (srv, p) => { ((Dictionary<string, object>)srv.PlayerStates[p]["info"])["coins"] = 150; Returning(srv, p); srv.GiveMaterials(p, "mat_02", 1); }, "m_001", "m_001", "m_001", "rr_002", "sh_002");
			LoadResources();
			var ui = MainUIController.Instance;
			ReachMain();
			EditMainCar();

			// A free motor's detail: its name and level; locking it turns sell and decompose off, and the device keeps it.
			var motors = ItemsOf("m_001").Where(id => id != MainCar()["motor"]).ToList();
			// One of the three m_001 the player was given besides the motor on the car.
			var detail = OpenDetail(EditablePartTypeEnum.motor, motors[0]);
			Assert.Equal("PartDetail", ui.UIFsm.ActiveStateName);
			Button Menu(string name) => detail.transform.Find("Details/Menu/" + name).GetComponent<Button>();
			Assert.Equal("1", detail.transform.Find("Details/Level").GetComponent<Text>().text);
			Assert.True(Menu("Sell").interactable && Menu("Decompose").interactable);
			Menu("Lock").onClick.Invoke();
			Assert.True(GameLocalSaveManager.IsPartLocked(motors[0]));
			Assert.False(Menu("Sell").interactable || Menu("Decompose").interactable);
			Menu("Lock").onClick.Invoke();
			Assert.False(GameLocalSaveManager.IsPartLocked(motors[0]));
			Assert.True(Menu("Sell").interactable);

			// Upgrade: two motors fed cost 200 coins, more than the player's 150, and are refused; one is taken for 100.
			Menu("Upgrade").onClick.Invoke();
			var upgrade = Shown<Twitchy.PartUpgradePanel>(MainUIController.PanelViewID.PartUpgrade);
			Assert.Equal("PartUpgrade", ui.UIFsm.ActiveStateName);
			var cells = upgrade.GetComponentsInChildren<PartSelectCell>(true).Where(c => c.gameObject.activeSelf).ToList();
			PartSelectCell Cell(string id) => cells.First(c => c.PartsData.id == id);
			Cell(motors[1]).Button.onClick.Invoke();
			Cell(motors[2]).Button.onClick.Invoke();
			// 100 coins for each level-1 motor fed.
			Assert.Equal("200", upgrade.transform.Find("Body/Info/Cost").GetComponent<Text>().text);
			upgrade.transform.Find("Body/Upgrade").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => PopupController.IsShowingPopup));
			// Refused: all three free motors are still there.
			Assert.Equal(3, ItemsOf("m_001").Count - 1);
			PopupController.GetCurrentTopPupup().BackButtonClose();
			PlayerLoop.RunFrames(10);
			// A second tap unpicks motors[2], leaving one motor to feed for 100 coins.
			Cell(motors[2]).Button.onClick.Invoke();
			upgrade.transform.Find("Body/Upgrade").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is ConfirmPopup));
			PlayerLoop.RunFrames(5);
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
			// One level-1 motor fed gives 20 exp.
			Assert.True(Wait(() => Convert.ToInt32(Player.GetPlayerPart(motors[0])["exp"]) == 20));
			// 150 − 100 = 50.
			Assert.Equal(50, Player.GetCurrency(StoreDataManager.Currency.coins));
			Assert.DoesNotContain(motors[1], Player.GetPartsList());
			// motors[2] wasn't fed and stays at level 1.
			Assert.Equal("Lv.1", Cell(motors[2]).level);

			// Back on the detail, the motor sold for its price; the page goes back to the part list.
			GameRun.TapBack();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "PartDetail"));
			detail = Shown<PartDetailPanel>(MainUIController.PanelViewID.PartDetail);
			int price = Player.GetPartsData(motors[0]).sellPrice;
			Menu("Sell").onClick.Invoke();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is ConfirmPopup));
			PlayerLoop.RunFrames(5);
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => !Player.GetPartsList().Contains(motors[0])));
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "PartSelect"));
			// The coins left after the upgrade plus the sale price.
			Assert.Equal(50 + price, Player.GetCurrency(StoreDataManager.Currency.coins));

			// A free body decomposed into its material, which the result popup shows.
			int mats = Player.GetMaterialQty("mat_01");
			detail = OpenDetail(EditablePartTypeEnum.body, ItemOf("sh_002"));
			Menu("Decompose").onClick.Invoke();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is ItemListPopup));
			PlayerLoop.RunFrames(5);
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => Player.GetMaterialQty("mat_01") == mats + 1));
			Assert.Empty(ItemsOf("sh_002"));
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is ItemListPopup popup && popup.GetComponentsInChildren<PartItemCell>().Any(c => c.Text == "1")));
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/No").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "PartSelect"));

			// The car's body modded: its first slot's confirmation shows the materials held and needed and the cost; the
			// modding animation fills its bar and shows the slot's new mod; its Ok goes back to the detail.
			var body = MainCar()["body"];
			int coins = Player.GetCurrency(StoreDataManager.Currency.coins);
			detail = OpenDetail(EditablePartTypeEnum.body, body);
			Menu("Mod").onClick.Invoke();
			var mod = Shown<PartModPanel>(MainUIController.PanelViewID.PartMod);
			Assert.Equal("PartMod", ui.UIFsm.ActiveStateName);
			mod.transform.Find("Slots/Slot0").GetComponent<Button>().onClick.Invoke();
			var confirm = Shown<ModPartConfirmPopPanel>(MainUIController.PanelViewID.ModPartConfirmPopPanel);
			// The mat_01 held after the decompose (mats + 1) out of 3 needed, then 1 mat_02 out of
			// 1.
			Assert.Equal(new[] { (mats + 1) + "/3", "1/1" }, confirm.GetComponentsInChildren<PartItemCell>().Select(c => c.Text));
			Assert.Equal("100", confirm.transform.Find("Cost").GetComponent<Text>().text);
			confirm.transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
			var anim = Shown<PartModdingAnimPanel>(MainUIController.PanelViewID.PartModdingAnim);
			Assert.Equal("PartModdingAnim", ui.UIFsm.ActiveStateName);
			// The mod is already stored, with its coins taken, while the animation is still
			// running.
			var slot = Player.GetPartsData(body).modSlots[0];
			Assert.Equal((ModSlotType.spd, 1), (slot.type, slot.count));
			Assert.Equal(coins - 100, Player.GetCurrency(StoreDataManager.Currency.coins));
			Assert.True(Wait(() => anim.transform.Find("Success").gameObject.activeSelf));
			// The bar is full once Success shows.
			Assert.Equal(1f, anim.transform.Find("Bar").GetComponent<Slider>().value);
			Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get(slot.subType), anim.transform.Find("Success/Mod/SubType").GetComponent<Text>().text);
			anim.transform.Find("Success/Ok").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "PartDetail"));
		}

		// Signed in on the main page: the main car's body detail, then its shell editor.
		ShellEditPanel OpenShellEditor(out string body)
		{
			SignIn("pack_a", Returning);
			LoadResources();
			ReachMain();
			body = MainCar()["body"];
			EditMainCar();
			OpenDetail(EditablePartTypeEnum.body, body).transform.Find("Details/Menu/ShellEdit").GetComponent<Button>().onClick.Invoke();
			return Shown<ShellEditPanel>(MainUIController.PanelViewID.ShellEditor);
		}

		[Fact]
		public void TheShellEditorPaintsTheBodyAndChangesItsStickerAndSavingStoresThem()
		{
			var editor = OpenShellEditor(out string body);
			var ui = MainUIController.Instance;
			Assert.Equal("ShellEdit", ui.UIFsm.ActiveStateName);
			var paint = CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial;

			// The picker starts at the body's colour; a hue picked paints the car; saving stores the colour, free.
			Assert.Equal(0f, editor.transform.Find("Body/Picker/Hue").GetComponent<Slider>().value, 3);
			// Hue 0 is the body's red; a third of the way round is green.
			editor.transform.Find("Body/Picker/Hue").GetComponent<Slider>().value = 1f / 3f;
			Assert.Equal((Color32)Color.green, (Color32)paint.color);
			int coins = Player.GetCurrency(StoreDataManager.Currency.coins);
			editor.transform.Find("Body/Controls/Save").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ((BodyData)Player.GetPartsData(body)).color == Color.green));
			// A colour change alone costs nothing.
			Assert.Equal(coins, Player.GetCurrency(StoreDataManager.Currency.coins));

			// Another sticker: the car shows it; saving asks for its price and stores it on the server.
			var stickers = ResourcesManager.GetStickerResList(Player.GetPartsData(body).resId).Keys.ToList();
			var cells = editor.GetComponentsInChildren<PartSelectCell>(true).Where(c => c.gameObject.activeSelf).ToList();
			Assert.Equal(stickers.Count, cells.Count);
			// The first sticker that differs from the one on the body.
			int other = stickers.FindIndex(k => k != ((BodyData)Player.GetPartsData(body)).sticker);
			cells[other].Button.onClick.Invoke();
			PlayerLoop.RunFrames(10);
			editor.transform.Find("Body/Controls/Save").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is ConfirmPopup));
			PlayerLoop.RunFrames(5);
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ((BodyData)Player.GetPartsData(body)).sticker == stickers[other]));
			// A new sticker costs 1000 coins.
			Assert.Equal(coins - 1000, Player.GetCurrency(StoreDataManager.Currency.coins));
			var serverBody = ((List<object>)state["parts"]).Cast<Dictionary<string, object>>().First(p => (string)p["itemId"] == body);
			Assert.Equal(stickers[other], serverBody["sticker"]);
			// The body's material is named after its sticker key.
			Assert.StartsWith(stickers[other], CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial.name);
			Assert.Equal((Color32)Color.green, (Color32)CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial.color);
		}

		[Fact]
		public void TheShellEditorsColourAndStickerPagesPaintTheBodyPlaceAStickerAndSavingStoresThem()
		{
			var editor = OpenShellEditor(out string body);
			var ui = MainUIController.Instance;

			// The shell editor's colour tab: the colour page, under the group's revert and save; a hue picked paints the car.
			editor.transform.Find("Body/Tabs/Color").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "ShellColorEditor"));
			editor = Shown<ShellEditPanel>(MainUIController.PanelViewID.ShellEditor);
			var group = Shown<ShellEditorGroupPanel>(MainUIController.PanelViewID.ShellEditorMiniGroup);
			editor.transform.Find("Body/Picker/Hue").GetComponent<Slider>().value = 1f / 3f;
			Assert.Equal((Color32)Color.green, (Color32)CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial.color);

			// Its sticker tab: the sticker page lists the body's stickers over the new colour; another one is placed on the car.
			editor.transform.Find("Body/Tabs/Sticker").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "ShellStickerEditor"));
			var stickers = Shown<ShellStickerEditorPanel>(MainUIController.PanelViewID.ShellStickerEditor);
			var keys = ResourcesManager.GetStickerResList(Player.GetPartsData(body).resId).Keys.ToList();
			var cells = stickers.GetComponentsInChildren<SelectableCell>();
			// Image 1 of each cell shows the sticker and image 0 shows the body's colour.
			Assert.Equal(keys.Select(k => k), cells.Select(c => c.ThumbnailImgs[1].sprite.name));
			Assert.All(cells, c => Assert.Equal((Color32)Color.green, (Color32)c.ThumbnailImgs[0].color));
			int other = keys.FindIndex(k => k != ((BodyData)Player.GetPartsData(body)).sticker);
			cells[other].GetComponent<Button>().onClick.Invoke();
			PlayerLoop.RunFrames(10);
			Assert.StartsWith(keys[other], CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial.name);

			// The group's save asks for the sticker's price; the server stores the sticker and the colour.
			int coins = Player.GetCurrency(StoreDataManager.Currency.coins);
			group.transform.Find("Controls/Save").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is ConfirmPopup));
			PlayerLoop.RunFrames(5);
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ((BodyData)Player.GetPartsData(body)).sticker == keys[other]));
			Assert.Equal(coins - 1000, Player.GetCurrency(StoreDataManager.Currency.coins));
			var serverBody = ((List<object>)state["parts"]).Cast<Dictionary<string, object>>().First(p => (string)p["itemId"] == body);
			// The server holds the colour as the int from Util.ColorToInt.
			Assert.Equal((keys[other], Util.ColorToInt(Color.green)), ((string)serverBody["sticker"], Convert.ToInt32(serverBody["color"])));
		}

		[Fact]
		public void APartOnAnotherCarIsNotFittedAndLeavingTheMainCarWithoutACorePartAsksToRevertIt()
		{
			SignIn("pack_a", Returning, "sh_002", "c_002", "m_002", "gr_002", "wh_002", "tr_002", "stf_002", "stm_001", "str_002", "rr_002");
			LoadResources();
			ReachMain();
			var ui = MainUIController.Instance;
			var car = Player.MainCarId;
			// Made through the API, so sh_002 is on the second car before the pages are used.
			var parts = CarRoomController.CreateNewCarRandomData(true);
			parts["name"] = "Second";
			bool? created = null;
			CustomizationAPIHandler.CreateCar(parts, ok => created = ok);
			Assert.True(Wait(() => created == true));
			var motor = MainCar()["motor"];
			string PopupText() => string.Join("|", PopupController.GetCurrentTopPupup().GetComponentsInChildren<Text>(true).Select(t => t.text));
			PartSelectPanel Type(EditablePartTypeEnum type)
			{
				Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "TypeSelect"));
				var types = Shown<TypeSelectPanel>(MainUIController.PanelViewID.TypeSelect);
				PlayerLoop.RunSeconds(1f);
				GameRun.TapListItem(types, (int)type);
				Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "PartSelect"));
				return Shown<PartSelectPanel>(MainUIController.PanelViewID.PartSelect);
			}
			void Equip(PartSelectPanel panel, string itemId)
			{
				Assert.True(Wait(() => panel.GetPartCell(itemId) != null));
				panel.GetPartCell(itemId).GetComponent<Button>().onClick.Invoke();
				PlayerLoop.RunFrames(5);
				panel.transform.Find("Body/Buttons/Equip").GetComponent<Button>().onClick.Invoke();
				PlayerLoop.RunFrames(5);
			}
			var loc = new Func<string, string>(Twitchy.Localization.TwitchyDynamicLocalizer.Get);
			void Back(string to) { PlayerLoop.RunSeconds(1f); GameRun.TapBack(); Assert.True(Wait(() => ui.UIFsm.ActiveStateName == to)); }

			// The other car's body: equipping it says it is used, and it is not fitted.
			EditMainCar();
			var bodies = Type(EditablePartTypeEnum.body);
			Equip(bodies, ItemOf("sh_002"));
			Assert.True(Wait(() => PopupController.IsShowingPopup));
			Assert.Contains(loc("PART_WAS_USED"), PopupText());
			PopupController.GetCurrentTopPupup().BackButtonClose();
			PlayerLoop.RunFrames(10);
			// The button still reads EQUIP, so the body was not fitted.
			Assert.Equal(loc("EQUIP"), bodies.transform.Find("Body/Buttons/Equip").GetComponentInChildren<Text>().text);

			// The motor taken off (its equip again): leaving the main car's pages asks to revert it, naming the motor.
			Back("TypeSelect");
			// Equip on the motor that is already fitted takes it off.
			Equip(Type(EditablePartTypeEnum.motor), motor);
			Back("TypeSelect");
			Back("CarSelect");
			PlayerLoop.RunSeconds(1f);
			GameRun.TapBack();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is ConfirmPopup));
			PlayerLoop.RunFrames(5);
			Assert.Contains(string.Format(loc("MAINCAR_MISSING_PARTS"), loc(loc("motor"))), PopupText());
			// Reverting keeps the car as it was, on the server too, and goes on to the main page.
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "Main"));
			Assert.Equal(motor, MainCar()["motor"]);
			// The motor is on the main car again, and the body stays on the second car.
			Assert.Equal(car, Player.GetPartCarId(motor));
			Assert.NotEqual(car, Player.GetPartCarId(ItemOf("sh_002")));
			var serverCar = ((List<object>)state["cars"]).Cast<Dictionary<string, object>>().First(c => (string)c["carId"] == car);
			Assert.Equal(motor, ((Dictionary<string, object>)serverCar["motor"])["itemId"]);
			// Reverting sends no save for the main car.
			Assert.DoesNotContain(game.Server.Log, l => l.StartsWith("PUT /player/cars/" + car));
		}

		[Fact]
		public void TheEmblemIsBuiltFromTheChosenLayersInTheirChosenColours()
		{
			Assert.True(game.Boot());
			Assert.True(Wait(() => MainUIController.Instance != null && MainUIController.Instance.UIFsm != null && MainUIController.Instance.UIFsm.ActiveStateName == "Title"));
			// Waits until the emblem art has loaded.
			Assert.True(Wait(() => EmblemManager.GetSprite("Z") != null));
			// The shipped layer art is blank; two layers get pixels: a pattern opaque on its left half, a core opaque all over.
			Sprite Art(string name, int w, int h, Func<int, bool> opaque)
			{
				var tex = new Texture2D(w, h) { name = name };
				// Pixels go row by row, so i % w is the column.
				tex.SetPixels(Enumerable.Range(0, w * h).Select(i => opaque(i % w) ? Color.white : Color.clear).ToArray());
				return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
			}
			// Opaque for x < 70, the left half of its 140 columns.
			EmblemManager.EmblemResourceDict["EP002"] = Art("EP002", 140, 128, x => x < 70);
			EmblemManager.EmblemResourceDict["EC003"] = Art("EC003", 72, 64, x => true);

			// The emblem popup, as the team's edit opens it: its pattern and core tabs, a layer and a colour picked on each.
			Sprite built = null;
			var popup = (EmblemEditPopup)PopupController.AddPopup(new Dictionary<string, object> { { "TYPE", "EmblemEdit" }, { "EMBLEM", EmblemManager.TempEmblemSetting } }, PopupController.PopupActionEnum.Overlap);
			popup.onConfirmEdit = data => EmblemManager.LoadEmblemSprite(string.Empty, data, sp => built = sp, true);
			// Thirty frames let the popup build its tabs and cells.
			PlayerLoop.RunFrames(30);
			void Pick(string tab, int layer, float hue)
			{
				popup.transform.Find("Tabs/" + tab).GetComponent<Toggle>().isOn = true;
				PlayerLoop.RunFrames(5);
				popup.GetComponentsInChildren<OptionCell>()[layer].CellButton.onClick.Invoke();
				foreach (var (slider, value) in new[] { ("Hue", hue), ("Saturation", 1f), ("Brightness", 1f) })
					popup.transform.Find("Picker/" + slider).GetComponent<Slider>().value = value;
			}
			// its reset button puts back the emblem it opened with
			var layers = popup.GetComponentInChildren<TeamEmblemSetupPanel>();
			string core = layers.Core;
			Pick("Core", 2, 0.5f);
			// The core layer changed; Reset must bring back the one the popup opened with.
			Assert.NotEqual(core, layers.Core);
			popup.transform.Find("Buttons/Reset").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(core, layers.Core);
			Pick("Pattern", 1, 1f / 3f);
			Pick("Core", 2, 0f);
			popup.transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => built != null));

			// The emblem is drawn in the mask's round: the pattern green where it is opaque, the core red over it, the mask white elsewhere.
			var emblem = built.texture;
			// The emblem is 256 × 256, whatever the sizes of the layers.
			Assert.Equal((256, 256), (emblem.width, emblem.height));
			// A corner lies outside the mask's round and stays clear.
			Assert.Equal(Color.clear, emblem.GetPixel(5, 5));
			Assert.Equal(Color.white, emblem.GetPixel(128, 40));
			Assert.Equal(Color.green, emblem.GetPixel(70, 100));
			Assert.Equal(Color.white, emblem.GetPixel(180, 100));
			// At the centre the core is drawn over the pattern.
			Assert.Equal(Color.red, emblem.GetPixel(120, 120));
		}

		[Fact]
		public void CarsAreCreatedSavedMadeMainAndDeletedOnTheServer()
		{
			SignIn("pack_a", "sh_002", "c_002", "m_002", "gr_002", "wh_002", "tr_002", "stf_002", "stm_001", "str_002", "rr_002");
			StartUI();
			var firstCar = Player.MainCarId;
			Assert.Single(Player.CarList);

			// A new car from the free parts.
			var parts = CarRoomController.CreateNewCarRandomData(true);
			// sh_002 is the first free body.
			Assert.Equal(ItemOf("sh_002"), parts["body"]);
			parts["name"] = "Second";
			bool? created = null;
			CustomizationAPIHandler.CreateCar(parts, ok => created = ok);
			Assert.True(Wait(() => created != null));
			Assert.True(created);
			Assert.Equal(2, Player.CarList.Count);
			var secondCar = Player.CarList.First(c => c != firstCar);
			// The parts are now held by the new car.
			Assert.Equal(secondCar, Player.GetPartCarId(ItemOf("sh_002")));
			Assert.Equal(2, ((List<object>)state["cars"]).Count);

			// Saving a car with another body moves that body over; the server keeps it.
			var edit = new Dictionary<string, string>(Player.CarDataDict[secondCar]);
			edit["body"] = MainCar()["body"];
			bool? saved = null;
			CustomizationAPIHandler.UpdateCar(secondCar, edit, ok => saved = ok);
			Assert.True(Wait(() => saved != null) && saved == true);
			Assert.Equal(secondCar, Player.GetPartsData(edit["body"]).carId);
			var serverCar = ((List<object>)state["cars"]).Cast<Dictionary<string, object>>().First(c => (string)c["carId"] == secondCar);
			Assert.Equal(edit["body"], ((Dictionary<string, object>)serverCar["body"])["itemId"]);

			bool? main = null;
			CustomizationAPIHandler.SetMainCar(secondCar, ok => main = ok);
			Assert.True(Wait(() => main != null) && main == true);
			Assert.Equal(secondCar, ((Dictionary<string, object>)state["info"])["carId"]);

			bool? deleted = null;
			CustomizationAPIHandler.DeleteCar(firstCar, ok => deleted = ok);
			Assert.True(Wait(() => deleted != null) && deleted == true);
			Assert.Equal(new[] { secondCar }, Player.CarList);
			// The server logs each request as method, path and status.
			Assert.Contains("DELETE /player/cars/" + firstCar + " 200", game.Server.Log);
		}

		[Fact]
		public void PartsAreUpgradedModdedPaintedSoldDecomposedAndMadeFromFragmentsOnTheServer()
		{
			SignIn("pack_a", (srv, p) => { srv.GiveMaterials(p, "mat_02", 1); srv.GiveFragments(p, "m_002", 25); }, "m_001", "m_001", "sh_002", "rr_002");
			var bar = StartUI();
			string BarCoins() => bar.transform.Find("Full/Coin").GetComponent<UnityEngine.UI.Text>().text;
			var motor = MainCar()["motor"];
			var fodder = ItemsOf("m_001").Where(id => id != motor).ToList();
			int coins = Player.GetCurrency(StoreDataManager.Currency.coins);

			// Upgrade: two level-1 motors fed, for the level's 100 coins each, give their fodder exp.
			bool? done = null;
			CustomizationAPIHandler.UpgradePart(motor, fodder, ok => done = ok);
			Assert.True(Wait(() => done != null) && done == true);
			// Two level-1 motors at 20 exp each give 40 exp, for 200 coins.
			Assert.Equal(40, Convert.ToInt32(Player.GetPlayerPart(motor)["exp"]));
			Assert.Equal(coins -= 200, Player.GetCurrency(StoreDataManager.Currency.coins));
			// The player bar shows the new coin count.
			Assert.Equal(coins.ToString(), BarCoins());
			Assert.Single(ItemsOf("m_001"));

			// Mod the body's speed slot: ModCost's 100 coins and its materials (mat_01 x3 with the body's own, mat_02 x1).
			var body = MainCar()["body"];
			done = null;
			CustomizationAPIHandler.ModPart(body, 0, ok => done = ok);
			Assert.True(Wait(() => done != null) && done == true);
			var slot = Player.GetPartsData(body).modSlots[0];
			Assert.Equal((ModSlotType.spd, 1), (slot.type, slot.count));
			Assert.StartsWith("SPD_", slot.subType);
			// mat_01 drops from 5 to 2 and mat_02 from 1 to 0.
			Assert.Equal((2, 0), (Player.GetMaterialQty("mat_01"), Player.GetMaterialQty("mat_02")));
			Assert.Equal(coins -= 100, Player.GetCurrency(StoreDataManager.Currency.coins));

			// Paint and sticker: a new sticker costs BodyEditCost's 1000 coins.
			done = null;
			CustomizationAPIHandler.UpdateBodySticker(body, "st_002", new Color32(0, 255, 0, 255), ok => done = ok);
			Assert.True(Wait(() => done != null) && done == true);
			var painted = (BodyData)Player.GetPartsData(body);
			Assert.Equal("st_002", painted.sticker);
			Assert.Equal((Color)new Color32(0, 255, 0, 255), painted.color);
			Assert.Equal(coins -= 1000, Player.GetCurrency(StoreDataManager.Currency.coins));

			// Sell a free roller for its price; decompose a free body into its material.
			done = null;
			CustomizationAPIHandler.SellParts(new List<string> { ItemOf("rr_002") }, ok => done = ok);
			Assert.True(Wait(() => done != null) && done == true);
			// The roller sells for 100 coins.
			Assert.Equal(coins += 100, Player.GetCurrency(StoreDataManager.Currency.coins));
			Assert.Empty(ItemsOf("rr_002"));
			Dictionary<string, int> gained = null;
			CustomizationAPIHandler.DecomposeParts(new List<string> { ItemOf("sh_002") }, (ok, got) => gained = got);
			Assert.True(Wait(() => gained != null));
			Assert.Equal(1, gained["mat_01"]);
			// The two left after the mod, plus one from the body.
			Assert.Equal(3, Player.GetMaterialQty("mat_01"));
			Assert.Empty(ItemsOf("sh_002"));

			// 20 of the 25 motor fragments make a new motor, marked new.
			int left = -1;
			CustomizationAPIHandler.RedeemFragments("m_002", (ok, qty) => left = qty);
			Assert.True(Wait(() => left >= 0));
			// 25 − 20 = 5.
			Assert.Equal(5, left);
			Assert.Equal(5, Player.GetFragmentsCount("m_002"));
			Assert.True(GameLocalSaveManager.IsNewPart(ItemOf("m_002")));

			// Selling the materials: mat_01 sells for 20 coins each.
			done = null;
			CustomizationAPIHandler.SellMaterial("mat_01", 2, ok => done = ok);
			Assert.True(Wait(() => done != null) && done == true);
			// Selling 2 of the 3 leaves 1 and brings 2 × 20 = 40 coins.
			Assert.Equal((1, coins + 40), (Player.GetMaterialQty("mat_01"), Player.GetCurrency(StoreDataManager.Currency.coins)));
			Assert.Equal((coins + 40).ToString(), BarCoins());
			// The server's coin count matches the game's.
			Assert.Equal(coins + 40, Convert.ToInt32(((Dictionary<string, object>)state["info"])["coins"]));
		}
			[Fact]
		public void CarSelectPicksACarByTapMakesItMainAndCreatesAndDeletesCarsOnTheServer()
		{
			SignIn("pack_a", Returning, "sh_002", "c_002", "m_002", "gr_002", "wh_002", "tr_002", "stf_002", "stm_001", "str_002", "rr_002", "rr_002", "rr_002");
			LoadResources();
			ReachMain();
			var ui = MainUIController.Instance;
			var firstCar = Player.MainCarId;
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CAR);
			var panel = Shown<CarSelect3DWorldPanel>(MainUIController.PanelViewID.CarSelect3DWorld);
			Assert.Equal("CarSelect3DWorld", ui.UIFsm.ActiveStateName);
			string ShownName() => panel.transform.Find("Body/Detail/CarData/NameInput").GetComponent<InputField>().text;
			Button Action(string name) => panel.transform.Find("Body/Buttons/" + name).GetComponent<Button>();
			// A tap on the screen where the world's camera sees the object.
			void Tap(Component target)
			{
				var cam = UnityEngine.Object.FindObjectOfType<CarSelect3DWorld>().GetComponentInChildren<Camera>();
				// The gesture reads Input.mousePosition, so it is set to the target's point on the
				// screen first.
				Input.mousePosition = cam.WorldToScreenPoint(target.transform.position);
				panel.GetComponentInChildren<TouchScript.Gestures.TapGesture>().Tap(Input.mousePosition);
				PlayerLoop.RunSeconds(0.5f);
			}
			Assert.True(Wait(() => ShownName() == "Blue Comet"));

			// The only car is not deleted.
			Action("Delete").onClick.Invoke();
			PlayerLoop.RunFrames(5);
			// With only one car, Delete asks nothing and does nothing.
			Assert.False(PopupController.IsShowingPopup);
			Assert.Single(Player.CarList);

			// The add-car slot: a tap focuses it, a second tap makes a car of the free parts on the server, shown focused.
			var slot = UnityEngine.Object.FindObjectOfType<CarSelect3DWorld_AddCarSlotObj>();
			Tap(slot);
			// The first tap only focuses the slot; this second tap makes the car.
			Tap(slot);
			Assert.True(Wait(() => Player.CarList.Count == 2));
			Assert.Equal(2, ((List<object>)state["cars"]).Count);
			var secondCar = Player.CarList.First(c => c != firstCar);
			Assert.True(Wait(() => ShownName() == Player.GetRaceCarData(secondCar).Name));

			// It is made the main car.
			PlayerLoop.RunSeconds(1f);
			Assert.True(Action("SetMain").interactable);
			Action("SetMain").onClick.Invoke();
			Assert.True(Wait(() => Player.MainCarId == secondCar));
			Assert.Equal(secondCar, ((Dictionary<string, object>)state["info"])["carId"]);
			// SetMain is off for the car that is already main.
			Assert.False(Action("SetMain").interactable);

			// A tap picks the first car; it is deleted on the server after the confirm.
			PlayerLoop.RunSeconds(1f);
			// The first car stands at the world's origin.
			Tap(UnityEngine.Object.FindObjectsOfType<CarSelect3DWorld_VisualCarObjInterface>().First(v => v.transform.position == Vector3.zero));
			Assert.Equal("Blue Comet", ShownName());
			Action("Delete").onClick.Invoke();
			Assert.True(Wait(() => PopupController.GetCurrentTopPupup() is ConfirmPopup));
			PlayerLoop.RunFrames(5);
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/Yes").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => Player.CarList.Count == 1));
			Assert.Equal(new[] { secondCar }, Player.CarList);
			Assert.Contains("DELETE /player/cars/" + firstCar + " 200", game.Server.Log);
			Assert.True(Wait(() => ShownName() == Player.GetRaceCarData(secondCar).Name));

			// Edit opens the car's detail page.
			PlayerLoop.RunSeconds(1f);
			Action("Edit").onClick.Invoke();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "CarSelect"));
			var detail = Shown<CarDetailPanel>(MainUIController.PanelViewID.CarDetail);
			var specs = new CarSpecs(Player.GetRaceCarData(secondCar), GameDataManager.PartsDataManager.RaceStaticFactors);
			// The shown speed is CarSpeed's value turned straight into a string.
			Assert.Equal(specs.CarSpeed().ToString(), detail.transform.Find("Body/CarData/Values/Speed").GetComponent<Text>().text);
		}
			[Fact]
		public void PartsAreFittedUnderTheCarRulesChangeTheStatsAndTheCarIsSavedOnTheServer()
		{
			SignIn("pack_a", Returning, "sh_002", "m_002");
			LoadResources();
			ReachMain();
			var ui = MainUIController.Instance;
			var car = Player.MainCarId;
			var newBody = ItemOf("sh_002");
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CAR);
			var world = Shown<CarSelect3DWorldPanel>(MainUIController.PanelViewID.CarSelect3DWorld);
			PlayerLoop.RunSeconds(1f);
			world.transform.Find("Body/Buttons/Edit").GetComponent<Button>().onClick.Invoke();
			var detail = Shown<CarDetailPanel>(MainUIController.PanelViewID.CarDetail);
			string Weight() => detail.transform.Find("Body/CarData/Values/Weight").GetComponent<Text>().text;
			var weight = Weight();
			PlayerLoop.RunSeconds(1f);
			detail.transform.Find("Body/Buttons/Edit").GetComponent<Button>().onClick.Invoke();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "TypeSelect"));
			var types = Shown<TypeSelectPanel>(MainUIController.PanelViewID.TypeSelect);
			PlayerLoop.RunSeconds(1f);

			// The motor: the double-shaft motor doesn't fit the start car's chassis; its equip is off and the hint says why.
			GameRun.TapListItem(types, (int)EditablePartTypeEnum.motor);
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "PartSelect"));
			var parts = Shown<PartSelectPanel>(MainUIController.PanelViewID.PartSelect);
			Assert.True(Wait(() => parts.GetPartCell(ItemOf("m_002")) != null));
			parts.GetPartCell(ItemOf("m_002")).GetComponent<Button>().onClick.Invoke();
			PlayerLoop.RunFrames(5);
			Assert.False(parts.transform.Find("Body/Buttons/Equip").GetComponent<Button>().interactable);
			Assert.Contains("does not fit the shaft type of your Chassis", parts.transform.Find("Body/Hint/Text").GetComponent<Text>().text);
			GameRun.TapBack();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "TypeSelect"));
			types = Shown<TypeSelectPanel>(MainUIController.PanelViewID.TypeSelect);
			PlayerLoop.RunSeconds(1f);

			// The body: the free body fitted; the part's details show it.
			GameRun.TapListItem(types, (int)EditablePartTypeEnum.body);
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "PartSelect"));
			parts = Shown<PartSelectPanel>(MainUIController.PanelViewID.PartSelect);
			Assert.True(Wait(() => parts.GetPartCell(newBody) != null));
			parts.GetPartCell(newBody).GetComponent<Button>().onClick.Invoke();
			PlayerLoop.RunFrames(5);
			Assert.Equal(Twitchy.Localization.TwitchyDynamicLocalizer.Get("sh_002"), parts.transform.Find("Body/Details/Name").GetComponent<Text>().text);
			Assert.True(parts.transform.Find("Body/Buttons/Equip").GetComponent<Button>().interactable);
			parts.transform.Find("Body/Buttons/Equip").GetComponent<Button>().onClick.Invoke();
			PlayerLoop.RunFrames(5);

			// Back on the car's page its stats are the new body's; leaving the car saves it on the server.
			GameRun.TapBack();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "TypeSelect"));
			PlayerLoop.RunSeconds(1f);
			GameRun.TapBack();
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "CarSelect"));
			detail = Shown<CarDetailPanel>(MainUIController.PanelViewID.CarDetail);
			// sh_002 weighs 18 and sh_001 weighs 20, so the car is 2 lighter.
			Assert.Equal((int.Parse(weight) - 2).ToString(), Weight());   // sh_002 weighs 18, sh_001 20
			PlayerLoop.RunSeconds(1f);
			GameRun.TapBack();
			// Leaving the car's pages saves it. The wait lasts until the body is on the car.
			Assert.True(Wait(() => Player.GetPartCarId(newBody) == car));
			var serverCar = ((List<object>)state["cars"]).Cast<Dictionary<string, object>>().First(c => (string)c["carId"] == car);
			Assert.Equal(newBody, ((Dictionary<string, object>)serverCar["body"])["itemId"]);
			Assert.True(Wait(() => ui.UIFsm.ActiveStateName == "Main"));
		}
	}
}

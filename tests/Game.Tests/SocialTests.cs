// Friends, teams' REST side and rankings, from the booted game against the server stand-in.
// The game's player is "Me"; Bob and Carl are other players, who act on the server directly (their own clients).
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Dorvivo.Minilegend;
using Twitchy.Localization;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SocialTests : EngineTest
	{
		readonly GameRun game = new GameRun();
		/// <summary>
		/// The carl field is set only by Boot and by tests that add Carl themselves.
		/// </summary>
		GameServer.Account me, bob, carl;

		RpcServer.TeamServer teams;

		public override void Dispose()
		{
			// Teams is set only by StartTeams, so tests without the team server skip this. The
			// game's channel is closed and given three frames before the server is disposed, so
			// the client never talks to a server that is already gone.
			if (teams != null) { TeamManager.Disconnect(); PlayerLoop.RunFrames(3); teams.Dispose(); }
			base.Dispose();
			game.Dispose();
		}

		/// <summary>
		/// This is null until the game has booted.
		/// </summary>
		static MainUIController UI { get { return MainUIController.Instance; } }

		// Another player, signed in on their own device with that session secret, with the coins a team costs.
		GameServer.Account Other(string name, string secret)
		{
			var p = game.Server.AddPlayer(name, "av_01", "pack_b");
			p.Info["coins"] = 5000;
			// The session table is written under its own lock, as every write to it in this file
			// is.
			lock (game.Server.Sessions) game.Server.Sessions[secret] = p.Id;
			return p;
		}

		// Boots the game to its title page and signs Me in with the stored credential; Bob and Carl play elsewhere.
		void Boot()
		{
			Assert.True(game.Boot());
			Assert.True(GameRun.RunUntil(() => UI != null && UI.UIFsm != null && UI.UIFsm.ActiveStateName == "Title"));
			me = game.Server.AddPlayer("Me", "av_02", "pack_a");
			bob = Other("Bob", "bob-secret");
			carl = Other("Carl", "carl-secret");
			game.Server.PvpRecords[me.Id] = new GameServer.PvpRecord { RankingPts = 120, Wins = 3, Losses = 1 };
			game.Server.PvpRecords[bob.Id] = new GameServer.PvpRecord { RankingPts = 300, Wins = 6, Losses = 3 };
			GameLocalSaveManager.SetPlayerCredential(me.Id, me.Secret);
			Assert.True(Await<bool>(done => PlayerAPIHandler.Login(done)));
			Assert.Equal("Me", GameDataManager.PlayerDataManager.PlayerName);
		}

		// The car room with its model car, and the player info and title bars, as the loading before the main page sets them up
		// (it goes on to the main page once the player's car can be built).
		static void ShowMenuPair()
		{
			CarRoomController.Instance.CreateModelCarRoom();
			CarRoomController.Instance.HideCar();
			MainUIController.MenuPair.SetPlayerInfo((PlayerInfoBar)UI.AddPanelView(MainUIController.PanelViewID.PlayerInfo));
			UI.SetMenuShortcut((MenuShortcut)UI.AddPanelView(MainUIController.PanelViewID.ShortcutMenu));
			PlayerLoop.RunFrames(2);
		}

		/// <summary>
		/// The session secret the game got at sign-in, so As can make calls as Me.
		/// </summary>
		string MySecret { get { return ServerCommManager.GetSessionSecret(); } }

		// Another player's call, as their own client makes it.
		Dictionary<string, object> As(string secret, string method, string path, string body = "")
		{
			var request = new GameServer.Request { Method = method, Path = path, Body = body };
			// The server answers as whichever player this session secret belongs to, so Bob's and
			// Carl's calls never pass through the game's own session.
			request.Headers["Authorization"] = "TFTK " + secret + ":1";
			if (body.Length > 0) request.Json = (Dictionary<string, object>)MiniJSON.Json.Deserialize(body);
			var response = game.Server.Dispatch(request);
			var text = System.Text.Encoding.UTF8.GetString(response.Body);
			var value = MiniJSON.Json.Deserialize(text);
			// A reply that is not a JSON object (the friend list is a bare array) is put under
			// "list". The caller always gets a dictionary, and FriendNamesOf reads that key.
			return value as Dictionary<string, object> ?? new Dictionary<string, object> { { "list", value } };
		}

		List<string> FriendNamesOf(string secret)
		{
			// Each friend's name is read from its profile. The casts throw if the reply has
			// another shape.
			return ((List<object>)As(secret, "GET", "social/friends")["list"]).Select(f => (string)((Dictionary<string, object>)((Dictionary<string, object>)f)["profile"])["name"]).ToList();
		}

		// Waits for a callback's answer from the server.
		static T Await<T>(Action<Action<T>> call)
		{
			bool done = false;
			T answer = default(T);
			// The callback may answer within the call or on a later frame. RunUntil pumps frames
			// until it does, and fails the test with this message if it never does.
			call(a => { answer = a; done = true; });
			Assert.True(GameRun.RunUntil(() => done), "No answer from the server");
			return answer;
		}

		string TopPopupText()
		{
			// After the popup shows, five more frames pass so its texts are filled in. Inactive
			// texts are joined too, separated by "|".
			GameRun.RunUntil(() => PopupController.IsShowingPopup);
			PlayerLoop.RunFrames(5);
			var popup = PopupController.GetCurrentTopPupup();
			return string.Join("|", popup.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text));
		}

		static List<FriendInfoCell> Cells(UIPanelView panel)
		{
			// Inactive children are searched as well, and then only cells whose own object is
			// active are kept, so hidden cells never count.
			return panel.GetComponentsInChildren<FriendInfoCell>(true).Where(c => c.gameObject.activeSelf).ToList();
		}

		[Fact]
		public void TheFriendPageShowsTheFriendsFromTheServer()
		{
			Boot();
			ShowMenuPair();
			game.Server.Befriend(me.Id, bob.Id, DateTime.UtcNow.AddDays(-2));
			As(MySecret, "POST", "social/requests", "{\"friendCode\": \"" + carl.FriendCode + "\"}");
			var ui = MainUIController.Instance;
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.FRIEND);
			SocialFriendPanel panel = null;
			Assert.True(GameRun.RunUntil(() => (panel = (SocialFriendPanel)ui.GetPanelView(MainUIController.PanelViewID.SocialFriend)) != null && panel.DataReady));
			PlayerLoop.RunFrames(5);
			Assert.Equal("Friends", ui.UIFsm.ActiveStateName);
			// Carl has Me's request pending and is listed before Bob, who is a friend.
			Assert.Equal(new[] { "Carl", "Bob" }, Cells(panel).Select(c => c.PlayerName));
			// Only Bob is a friend, and a level-1 player may have 11, hence "1/11".
			Assert.Equal("1/11", panel.transform.Find("Body/FriendCount").GetComponent<UnityEngine.UI.Text>().text);

			// a gift to every friend, once a day
			int bobsPoints = Convert.ToInt32(((Dictionary<string, object>)game.Server.PlayerStates[bob.Id]["info"])["giftPoints"]);
			// Gifting every friend turns Bob's gift button off, and his gift points on the server
			// rise by exactly one.
			panel.ButtonList[0].onClick.Invoke();
			Assert.True(GameRun.RunUntil(() => !Cell(panel, "Bob").CellButtons[(int)FriendInfoCell.ButtonIdx.Gift].interactable));
			Assert.Equal(bobsPoints + 1, Convert.ToInt32(((Dictionary<string, object>)game.Server.PlayerStates[bob.Id]["info"])["giftPoints"]));

			// removing Bob, after the confirmation; it shows on his list too
			Tap(Cell(panel, "Bob"), FriendInfoCell.ButtonIdx.Remove);
			Assert.Contains("Remove Bob from your friends?", TopPopupText());
			PopupController.GetCurrentTopPupup().transform.Find("Buttons/Yes").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.True(GameRun.RunUntil(() => !Cells(panel).Any(c => c.PlayerName == "Bob")));
			// The removal must show on Bob's own list too, not just on Me's page.
			Assert.Empty(FriendNamesOf("bob-secret"));
			PlayerLoop.RunFrames(30);

			ui.ReturnToMainPage();
			Assert.True(GameRun.RunUntil(() => ui.UIFsm.ActiveStateName != "Friends"));
		}

		// A friend's home button opens their info with their car beside the player's; its race button starts a test race against it.
		[Fact]
		public void AFriendsCarOpensInItsDetailAndATestRaceStartsAgainstIt()
		{
			BootToMain(() => game.Server.Befriend(me.Id, bob.Id, DateTime.UtcNow.AddDays(-2)));
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.FRIEND);
			SocialFriendPanel panel = null;
			game.Until(() => (panel = (SocialFriendPanel)UI.GetPanelView(MainUIController.PanelViewID.SocialFriend)) != null && panel.DataReady);
			PlayerLoop.RunFrames(30);
			Tap(Cell(panel, "Bob"), FriendInfoCell.ButtonIdx.Home);
			PlayerInfoPopup player = null;
			game.Until(() => (player = Top<PlayerInfoPopup>(PopupPanel.PopupTypeEnum.PlayerInfo)) != null);
			PlayerLoop.RunFrames(30);
			Assert.Equal("Bob", player.transform.Find("Name").GetComponent<UnityEngine.UI.Text>().text);
			Assert.True(player.ButtonList[(int)PlayerInfoPopup.ButtonIdx.DEL_FRIEND].gameObject.activeSelf);
			// Bob's current car is the one whose carId matches his info. The parts are the car's
			// dictionary values.
			var car = bob.Cars.Cast<Dictionary<string, object>>().Single(c => Equals(c["carId"], bob.Info["carId"]));
			// Part ids are sorted on both sides, so only the set of parts is compared and not
			// their order.
			Assert.Equal(car.Values.OfType<Dictionary<string, object>>().Select(p => (string)p["partId"]).OrderBy(p => p), player.TargetRaceCarData.partsDict.Values.Select(p => p.partsId).OrderBy(p => p));
			Assert.True(player.transform.Find("CarData/DiffGraph").gameObject.activeSelf);

			// the session's first race: the test race sets the race variables itself (a test race on the PvP stage)
			player.ButtonList[(int)PlayerInfoPopup.ButtonIdx.RACE].onClick.Invoke();
			// The race has begun once two car status controllers exist.
			game.Until(() => UI.UIFsm.ActiveStateName == "InGame" && RaceManager.Instance.GetComponentsInChildren<CarStatusController>().Length == 2);
			Assert.Equal(RaceMode.TEST_TA, RaceManager.Instance.RaceMode);
			Assert.Equal(GameDataManager.PvpDataManager.GetCurrentPvpStageId(), UI.UIFsm.FsmVariables.FindFsmString("stageIDSelected").Value);
			Assert.Null(Top<PlayerInfoPopup>(PopupPanel.PopupTypeEnum.PlayerInfo));
			// Sorting puts false first: one car is the player's own, the other races as a shadow.
			Assert.Equal(new[] { false, true }, RaceManager.Instance.GetComponentsInChildren<ModelCar>().Select(m => m.shadowCar).OrderBy(s => s));   // the friend's car races as a shadow
		}

		// The friend pages' tab, once the pages stand still.
		static void Tab(string name)
		{
			// The tab is only tapped once no view is animating.
			Assert.True(GameRun.RunUntil(() => !UI.AnyViewPlayingAnimation()));
			Button(UI.GetPanelView(MainUIController.PanelViewID.SocialGroup), "Body/Tabs/" + name).onClick.Invoke();
		}
		static FriendInfoCell Cell(UIPanelView panel, string name) { return Cells(panel).Single(c => c.PlayerName == name); }
		static void Tap(FriendInfoCell cell, FriendInfoCell.ButtonIdx button) { cell.CellButtons[(int)button].onClick.Invoke(); }

		[Fact]
		public void TheAddFriendPageAcceptsRequestsAsksPlayersAndSearchesByCode()
		{
			// BootToMain adds only Bob, so Carl is added here. His request is sent before sign-in,
			// so the game finds it at login.
			BootToMain(() => { carl = Other("Carl", "carl-secret"); As("carl-secret", "POST", "social/requests", "{\"friendCode\": \"" + me.FriendCode + "\"}"); });
			var ui = MainUIController.Instance;
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.FRIEND);
			Assert.True(GameRun.RunUntil(() => ui.GetPanelView(MainUIController.PanelViewID.SocialFriend) is SocialFriendPanel f && f.DataReady));
			Tab("AddFriends");
			UIPanelView page = null;
			// The page is ready once it shows two cells: Carl's request and Bob among the other
			// players.
			game.Until(() => (page = ui.GetPanelView(MainUIController.PanelViewID.SocialAddFriend)) != null && Cells(page).Count == 2);
			Assert.Equal("AddFriends", ui.UIFsm.ActiveStateName);
			Assert.Equal(new[] { "Carl", "Bob" }, Cells(page).Select(c => c.PlayerName));   // Carl's request, then Bob among the other players

			Tap(Cell(page, "Carl"), FriendInfoCell.ButtonIdx.Accept);
			Assert.True(GameRun.RunUntil(() => FriendNamesOf("carl-secret").Contains("Me")));
			Tap(Cell(page, "Bob"), FriendInfoCell.ButtonIdx.Add);
			// Bob must have exactly one received request, the one the Add button sent.
			Assert.True(GameRun.RunUntil(() => ((List<object>)As("bob-secret", "GET", "social/requests")["received"]).Count == 1));
			PlayerLoop.RunFrames(30);

			// the search by friend code: an unknown code gets its message
			page.ButtonList[0].onClick.Invoke();
			SocialSearchFriendPopPanel search = null;
			Assert.True(GameRun.RunUntil(() => (search = ui.GetPanelView(MainUIController.PanelViewID.SocialSearchFriendPopPanel) as SocialSearchFriendPopPanel) != null));
			PlayerLoop.RunFrames(30);
			search.transform.Find("Body/Input").GetComponent<UnityEngine.UI.InputField>().text = "NOBODY";
			search.transform.Find("Body/Search").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.Contains("Could not search for players.", TopPopupText());
			// An unknown code makes the game call GET /players/NOBODY, and the server answers 404.
			Assert.Contains("GET /players/NOBODY 404", game.Server.Log);
			PopupController.RemoveAllPopup();
			PlayerLoop.RunFrames(30);

			// back goes to the main page, the tabs with it
			GameRun.TapBack();
			game.Until(() => ui.UIFsm.ActiveStateName == "Main" && ui.GetPanelView(MainUIController.PanelViewID.SocialGroup) == null);
		}

		[Fact]
		public void FriendsAreFoundAskedAcceptedAndRemovedOnBothLists()
		{
			Boot();
			var social = GameDataManager.SocialManager;
			var found = Await<Dictionary<string, object>>(done => social.SearchPlayerByFriendCode(bob.FriendCode, (ok, data) => done(data)));
			Assert.Equal("Bob", found["name"]);

			Assert.True(Await<bool>(done => social.UpdateFirendList(done)));
			Assert.True(Await<bool>(done => social.SendFriendRequest(bob.FriendCode, done)));
			Assert.True(social.IsRequestSent(bob.FriendCode));
			var bobsRequests = (List<object>)As("bob-secret", "GET", "social/requests")["received"];
			var fromMe = (Dictionary<string, object>)bobsRequests.Single();
			Assert.Equal("Me", ((Dictionary<string, object>)fromMe["profile"])["name"]);

			// Bob accepts; Carl asks Me, and Me accepts through the game
			As("bob-secret", "POST", "social/requests/" + fromMe["requestId"]);
			As("carl-secret", "POST", "social/requests", "{\"friendCode\": \"" + me.FriendCode + "\"}");
			Assert.True(Await<bool>(done => social.GetFriendRequests(done)));
			Assert.True(social.IsRequestReceived(carl.FriendCode));
			Assert.True(Await<bool>(done => social.AcceptFriendRequest(carl.FriendCode, done)));
			Assert.True(social.HasFriendData(carl.FriendCode));   // the accept refreshes the list, though it was fetched just now
			Assert.True(Await<bool>(done => social.GetFriendList(done)));
			// The keys are sorted, so the check does not depend on the order of the game's
			// dictionary.
			Assert.Equal(new[] { bob.FriendCode, carl.FriendCode }, social.FriendList.Keys.OrderBy(k => k));
			Assert.Equal(((Dictionary<string, object>)game.Server.PlayerStates[bob.Id]["info"])["carId"], ((Dictionary<string, object>)((Dictionary<string, object>)social.GetFriendData(bob.FriendCode)["profile"])["car"])["carId"]);
			Assert.Equal(new[] { "Me" }, FriendNamesOf("bob-secret"));
			Assert.Equal(new[] { "Me" }, FriendNamesOf("carl-secret"));

			Assert.True(Await<bool>(done => social.RemoveFriend(bob.FriendCode, string.Empty, done)));
			// The friend is dropped from the game's list at once, before the list is fetched
			// again.
			Assert.False(social.HasFriendData(bob.FriendCode));
			Assert.Empty(FriendNamesOf("bob-secret"));
			Assert.True(Await<bool>(done => social.GetFriendList(done)));
			Assert.Equal(new[] { carl.FriendCode }, social.FriendList.Keys);
		}

		[Fact]
		public void AnUnknownCodeAndAFullFriendListGetTheirMessages()
		{
			Boot(); // a new player is level 1: 11 friends at most
			var social = GameDataManager.SocialManager;
			Assert.True(Await<bool>(done => social.UpdateFirendList(done)));
			var unknown = As(MySecret, "GET", "players/NOBODY");
			Assert.Equal("SRVERR_IDNOTFOUND", unknown["error"]);
			social.SearchPlayerByFriendCode("NOBODY", (ok, data) => { });
			Assert.Contains("Could not search for players.", TopPopupText());

			PopupController.RemoveAllPopup();
			var codes = new List<string>();
			// A level-1 player can have at most 11 friends. Eleven strangers (sessions "s0" to
			// "s10") each ask Me, and Me accepts all of them, which fills the list at 11/11. The
			// twelfth request, to Bob, must then fail.
			for (int i = 0; i < 11; i++)
			{
				var other = Other("Friend " + i, "s" + i);
				codes.Add(other.FriendCode);
				As("s" + i, "POST", "social/requests", "{\"friendCode\": \"" + me.FriendCode + "\"}");
			}
			Assert.True(Await<bool>(done => social.GetFriendRequests(done)));
			foreach (var code in codes)
				Assert.True(Await<bool>(done => social.AcceptFriendRequest(code, done)));
			// The server's own refusal is checked first, then the message the game shows for the
			// same request.
			var full = As(MySecret, "POST", "social/requests", "{\"friendCode\": \"" + bob.FriendCode + "\"}");
			Assert.Equal("SRVERR_FRIENDLIMIT", full["error"]);
			social.SendFriendRequest(bob.FriendCode, ok => { });
			Assert.Contains("Could not send the friend request.", TopPopupText());
		}

		// SocialManager's rules for where a player stands with the player: self, friend, pending (they asked), sent
		// (the player asked) or a stranger; and which call a tap on "add" or "remove" makes in each case.
		[Fact]
		public void SocialManagerSortsPlayersByTheirFriendState()
		{
			Boot();
			var social = GameDataManager.SocialManager;
			var dave = Other("Dave", "dave-secret");
			As("bob-secret", "POST", "social/requests", "{\"friendCode\": \"" + me.FriendCode + "\"}");
			As("carl-secret", "POST", "social/requests", "{\"friendCode\": \"" + me.FriendCode + "\"}");
			// Me accepts the last request received, which is Carl's. Bob's request stays pending,
			// and Me's request to Dave stays sent.
			As(MySecret, "POST", "social/requests/" + ((Dictionary<string, object>)((List<object>)As(MySecret, "GET", "social/requests")["received"]).Last())["requestId"]);
			As(MySecret, "POST", "social/requests", "{\"friendCode\": \"" + dave.FriendCode + "\"}");

			Assert.Equal(new[] { "Carl" }, FriendNamesOf(MySecret));
			Func<string, string> mode = code => Await<string>(done => social.CheckFirendMode(code, done));
			Assert.Equal("SELF", mode(me.FriendCode));
			Assert.Equal("SELF", mode(""));
			Assert.Equal("FRIEND", mode(carl.FriendCode));
			Assert.Equal("PENDING", mode(bob.FriendCode));
			Assert.Equal("SENT", mode(dave.FriendCode));
			// A code no player has is still sorted as "PLAYER".
			Assert.Equal("PLAYER", mode("NOBODY"));

			// random players leave out the player, friends and both kinds of request
			var eve = Other("Eve", "eve-secret");
			// All five codes are offered as random players. Only Eve is a stranger, so every other
			// code must be dropped.
			social.DeserializeRandomPlayerList(new List<object> { me.FriendCode, carl.FriendCode, bob.FriendCode, dave.FriendCode, eve.FriendCode }
				.Select(c => (object)new Dictionary<string, object> { { "friendCode", c } }).ToList());
			Assert.Equal(new[] { eve.FriendCode }, social.RandomPlayerList.Keys);

			// "add" accepts a pending request; "remove" withdraws a sent one
			Assert.True(Await<bool>(done => social.SendRequestOrAcceptFriend(bob.FriendCode, done)));
			Assert.True(Await<bool>(done => social.GetFriendList(done))); // the list is kept for 20 s; the friend page fetches it anew
			Assert.Equal("FRIEND", mode(bob.FriendCode));
			// The sent request is withdrawn, and Dave's received list on the server must then be
			// empty.
			Assert.True(Await<bool>(done => social.RejectRequesOrRemoveFriend(dave.FriendCode, done)));
			Assert.Empty((List<object>)As("dave-secret", "GET", "social/requests")["received"]);
			Assert.Equal("PLAYER", mode(dave.FriendCode));
		}

		// The teams' RPC server, as the host starts it beside the game server, at RPCManager's port (or at any free one,
		// when only the other players' clients and the REST side use it).
		void StartTeams(int port = 4198)
		{
			teams = game.Server.TeamServerFor().Start(port);
		}

		[Fact]
		public void ATeamMadeOverTheChannelShowsInTheTeamInfoAndRankings()
		{
			Boot();
			// Me is given the coins a team costs on the server, before the team is made.
			me.Info["coins"] = 5000;   // what a team costs
			StartTeams();
			TeamManager.TeamInfo made = null;
			EventHandler<TeamManager.TeamInfoEventArgs> created = (sender, e) => made = e.teams[0];
			TeamManager.TeamCreated += created;
			try
			{
				bool connected = false;
				// The handler is attached before Connect, so a connection made within the call is
				// not missed. It is detached right after, because the event is static.
				EventHandler onConnected = (sender, e) => connected = true;
				TeamManager.TeamConnected += onConnected;
				TeamManager.Connect();
				Assert.True(GameRun.RunUntil(() => connected));
				TeamManager.TeamConnected -= onConnected;
				TeamManager.CreateTeam("Speed Kings", "{\"version\":1}", false, "Welcome");
				Assert.True(GameRun.RunUntil(() => made != null));
			}
			finally { TeamManager.TeamCreated -= created; }

			var info = Await<Dictionary<string, object>>(done => TeamManager.GetTeamInfo(made.TeamID, (ok, data) => done(data)));
			Assert.Equal("Speed Kings", info["name"]);
			Assert.Equal("Welcome", info["motd"]);
			// The version comes from the emblem JSON the team was created with.
			Assert.Equal(1L, Convert.ToInt64(((Dictionary<string, object>)info["emblem"])["version"]));
			Assert.Equal(me.FriendCode, ((Dictionary<string, object>)((List<object>)info["members"]).Single())["playerId"]);
			var table = Await<Dictionary<string, object>>(done => ServerCommManager.GetTeamRankingTable((ok, data) => done(data)));
			var row = (Dictionary<string, object>)((List<object>)table["data"]).Single();
			Assert.Equal(made.TeamID, row["teamId"]);
			// The team's only member is Me, so its ranking points equal Me's PvP record: 120.
			Assert.Equal(120L, Convert.ToInt64(row["rankingPts"]));
		}

		// The team page (the Guild state) with its content, Team: its own page machine's states call the content controller
		// (Init, InitComplete on entering, OnWaitForActions once waiting, SwitchUI on a switch).
		TeamContentController team;

		void OpenTeamPage()
		{
			// The team page waits for the emblem sprites, and "Z" is checked as the last to load.
			Assert.True(GameRun.RunUntil(() => EmblemManager.GetSprite("Z") != null));   // the emblem parts, the letters last
			// the main page's messages (ad reward, bonus, offers) come in their own time: put each away, then tap again
			for (int tries = 0; team == null && tries < 5; tries++)
			{
				while (PopupController.IsShowingPopup) { PopupController.RemoveTopPopup(); PlayerLoop.RunFrames(10); }
				Assert.True(GameRun.RunUntil(() => !UI.AnyViewPlayingAnimation()));
				UI.GetPanelView(MainUIController.PanelViewID.ShortcutMenu).ButtonList[(int)MenuShortcut.MenuBtnIdx.GUILD].onClick.Invoke();   // the menu's team button
				// The wait ends on either the team page or a new popup; a popup is put away on the
				// next try.
				GameRun.RunUntil(() => (team = UnityEngine.Object.FindObjectOfType<TeamContentController>()) != null || PopupController.IsShowingPopup);
			}
			Assert.NotNull(team);
			Assert.Equal("Guild", UI.UIFsm.ActiveStateName);
		}

		void RunTeamPage(Func<bool> until)
		{
			Assert.True(GameRun.RunUntil(until));
		}

		// The team's info popup, by the chat's info button.
		TeamInfoPopup OpenTeamInfo()
		{
			Button(Content, "Chat/Info").onClick.Invoke();
			TeamInfoPopup info = null;
			RunTeamPage(() => (info = Top<TeamInfoPopup>(PopupPanel.PopupTypeEnum.TeamInfo)) != null);
			PlayerLoop.RunFrames(30);
			return info;
		}

		TeamContent Content { get { return (TeamContent)team.TargetContent; } }
		string ContentText(string path) { return team.transform.Find(path).GetComponent<UnityEngine.UI.Text>().text; }

		// Me at level 10 with the coins a team costs (SystemData's LevelLock) signs in from the title to the main page, and
		// opens the team page.
		void BootToTeamPage()
		{
			BootToMain();
			StartTeams();
			OpenTeamPage();
		}

		void BootToMain(Action beforeSignIn = null)
		{
			Assert.True(game.Boot());
			me = game.Server.AddPlayer("Me", "av_02", "pack_a");
			// The tutorial is marked done. The experience of 4600 is what the comment above gives
			// as level 10, and the 6000 coins cover the 5000 a team costs.
			me.Info["tutorialDone"] = true;
			me.Info["exp"] = 4600;
			me.Info["coins"] = 6000;
			// Every bonus day is marked redeemed before sign-in.
			me.RedeemedDays = me.BonusDays;
			bob = Other("Bob", "bob-secret");
			GameLocalSaveManager.SetPlayerCredential(me.Id, me.Secret);
			// The stored terms version is set to the game's own before sign-in.
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			// This runs after the players exist but before the title is tapped, so whatever it
			// sets up on the server is already there when the game signs in.
			if (beforeSignIn != null) beforeSignIn();
			Assert.True(GameRun.RunUntil(() => UI.GetPanelView(MainUIController.PanelViewID.Title) != null && UI.GetPanelView(MainUIController.PanelViewID.Title).IsPanelShown));
			UI.GetPanelView(MainUIController.PanelViewID.Title).ButtonList[0].onClick.Invoke();
			Assert.True(GameRun.RunUntil(() => UI.UIFsm.ActiveStateName == "Main" && UI.GetPanelView(MainUIController.PanelViewID.Main) != null && UI.GetPanelView(MainUIController.PanelViewID.Main).IsPanelShown
				&& !UI.GetPanelView(MainUIController.PanelViewID.Main).IsPlayingEnterPanelAnimation));
			PlayerLoop.RunFrames(30);
			GameRun.PutAwayHomeScreenMessages();
		}

		static UnityEngine.UI.Button Button(Component on, string path) { return on.transform.Find(path).GetComponent<UnityEngine.UI.Button>(); }
		static UnityEngine.UI.InputField Input(Component on, string path) { return on.transform.Find(path).GetComponent<UnityEngine.UI.InputField>(); }
		static T Top<T>(PopupPanel.PopupTypeEnum type) where T : PopupPanel { return PopupController.GetTopPupup(type) as T; }
		List<string> History() { return Content.TeamChatPanel.GetComponentsInChildren<EventHistoryCell>().Select(c => c.Message).ToList(); }

		// The option button opens the team edit popup; its create button makes the team, which the chat panel then shows.
		void CreateTeamFromPage(string name, string message, bool isPublic = true)
		{
			// This starts only when the player has no team: the search panel is up and the chat is
			// hidden.
			RunTeamPage(() => team.Fsm.ActiveStateName == "Wait" && Content.SearchPanel.gameObject.activeSelf);
			Assert.False(Content.TeamChatPanel.gameObject.activeSelf);
			// Single asserts there is exactly one shortcut menu under the UI.
			Button(UI.transform.GetComponentsInChildren<MenuShortcut>(true).Single(), "OptionButton").onClick.Invoke();
			TeamEditPopup edit = null;
			RunTeamPage(() => (edit = Top<TeamEditPopup>(PopupPanel.PopupTypeEnum.TeamEdit)) != null);
			PlayerLoop.RunFrames(30);
			Input(edit, "TeamName").text = name;
			Input(edit, "TeamMessage").text = message;
			edit.transform.Find("Public").GetComponent<UnityEngine.UI.Toggle>().isOn = isPublic;
			edit.ButtonList[(int)TeamEditPopup.ButtonIdx.Create].onClick.Invoke();
			RunTeamPage(() => Content.TeamChatPanel.gameObject.activeSelf && ContentText("Chat/Title") == name);
		}

		// The title plays the opening music, the menus the menu music and the team page its own.
		[Fact]
		public void TheTitleTheMenusAndTheTeamPagePlayTheirMusic()
		{
			BootToTeamPage();
			var music = UnityEngine.Object.FindObjectOfType<AudioManager>().GetComponent<AudioSource>();
			Assert.True(GameRun.RunUntil(() => music.played.Count == 3));
			Assert.Equal(new[] { "bgm_opening", "bgm_menu", "bgm_team" }, music.played.Select(c => c.name));
			UI.GetPanelView(MainUIController.PanelViewID.ShortcutMenu).ButtonList[(int)MenuShortcut.MenuBtnIdx.MAIN_PAGE].onClick.Invoke();
			Assert.True(GameRun.RunUntil(() => music.played.Count == 4));
			Assert.Equal("bgm_menu", music.played[3].name);
		}

		[Fact]
		public void ATeamIsCreatedFromTheTeamPage()
		{
			BootToTeamPage();
			CreateTeamFromPage("Speed Kings", "Welcome");
			Assert.Equal("Welcome", ContentText("Chat/Message/Viewport/Text"));
			Assert.Equal("1/1", ContentText("Chat/Online"));
			Assert.NotNull(((UnityEngine.UI.Image)Content.transform.Find("Chat/Emblem").GetComponent<UnityEngine.UI.Image>()).sprite);
			// The player had 6000 coins and the team cost 5000, so 1000 must be left in the game
			// and on the server.
			Assert.Equal((1000, 1000), (GameDataManager.PlayerDataManager.GetCurrency(StoreDataManager.Currency.coins), Convert.ToInt32(me.Info["coins"])));   // on the server too
			var info = Await<Dictionary<string, object>>(done => TeamManager.GetTeamInfo(GameDataManager.PlayerDataManager.TeamId, (ok, data) => done(data)));
			Assert.Equal("Speed Kings", info["name"]);
			Assert.Equal(me.FriendCode, ((Dictionary<string, object>)((List<object>)info["members"]).Single())["playerId"]);
		}

		[Fact]
		public void ATeamIsFoundAndJoinedFromTheTeamPageOnceItsLeaderApproves()
		{
			BootToTeamPage();
			using (var bobs = new RpcPeer(teams.Port, "bob-secret"))
			{
				bobs.Send(new RPCMsg { CreateTeam = new CreateTeam { Name = "Bob's Blue Racers", Emblem = MiniJsonTools.ToJson(EmblemManager.CreateRandomEmblemSetting()), Approval = true, Motd = "Hi" } });
				// The team's id is taken from the team status the server sends after Bob creates
				// it.
				string teamId = bobs.ReceiveUntil(RPCMsg.MsgOneofCase.TeamStatus).TeamStatus.TeamId;
				RunTeamPage(() => team.Fsm.ActiveStateName == "Wait" && Content.SearchPanel.gameObject.activeSelf);

				Input(Content, "Search/Input").text = "blue";
				Button(Content, "Search/Find").onClick.Invoke();
				TeamInfoCell cell = null;
				RunTeamPage(() => (cell = Content.SearchPanel.GetComponentsInChildren<TeamInfoCell>().FirstOrDefault()) != null);
				Assert.Equal("Bob's Blue Racers", cell.TeamName);
				// A new team has its leader as its only member, out of 25 places.
				Assert.Equal("1/25", cell.MemberCount);

				// the team's info, with its members; the join button asks to join
				cell.CellButton.onClick.Invoke();
				TeamInfoPopup info = null;
				RunTeamPage(() => (info = Top<TeamInfoPopup>(PopupPanel.PopupTypeEnum.TeamInfo)) != null);
				PlayerLoop.RunFrames(30);
				Assert.Equal(new[] { "Bob" }, info.GetComponentsInChildren<MemberInfoCell>().Select(m => m.PlayerName));
				Assert.Equal("ID:#" + teamId, info.transform.Find("Id").GetComponent<UnityEngine.UI.Text>().text);
				info.ButtonList[(int)TeamInfoPopup.ButtonIdx.Join].onClick.Invoke();
				RunTeamPage(() => Top<MessagePopup>(PopupPanel.PopupTypeEnum.Message) != null);
				Assert.Contains("Your request to join has been sent.", TopPopupText());
				// Bob leads the team, so Me's join request reaches him, identified by Me's friend
				// code.
				Assert.Equal(me.FriendCode, bobs.ReceiveUntil(RPCMsg.MsgOneofCase.JoinRequest).JoinRequest.PlayerId);

				bobs.Send(new RPCMsg { JoinApproval = new JoinApproval { PlayerId = me.FriendCode, Approved = true } });
				RunTeamPage(() => Content.TeamChatPanel.gameObject.activeSelf && ContentText("Chat/Title") == "Bob's Blue Racers");
				// With Me approved, the team has two members.
				Assert.EndsWith("/2", ContentText("Chat/Online"));
				Assert.Equal(teamId, GameDataManager.PlayerDataManager.TeamId);
			}
		}

		[Fact]
		public void TheTeamChatsAndItsLeaderSetsTheTeamMessage()
		{
			BootToTeamPage();
			CreateTeamFromPage("Speed Kings", "Welcome");
			using (var bobs = new RpcPeer(teams.Port, "bob-secret"))
			{
				bobs.Send(new RPCMsg { JoinTeam = new JoinTeam { TeamId = GameDataManager.PlayerDataManager.TeamId } });
				// Bob's join shows in the history as an entry naming him. Entries without a
				// message are skipped.
				RunTeamPage(() => History().Any(m => m != null && m.Contains("Bob")));

				// Me talks: the chat button opens the input, the end of the edit sends it; Bob hears it
				Button(Content, "Chat/Talk").onClick.Invoke();
				var input = Input(Content, "Chat/Input");
				Assert.True(input.gameObject.activeSelf);
				input.text = "Race at eight";
				// Setting InputField.text does not raise onEndEdit, so the end of the edit is
				// raised by hand to send the message.
				input.onEndEdit.Invoke(input.text);
				RunTeamPage(() => History().Contains("Race at eight"));
				Assert.Equal("Race at eight", bobs.ReceiveUntil(RPCMsg.MsgOneofCase.TeamChatReceived).TeamChatReceived.Message);
				bobs.Send(new RPCMsg { TeamChat = new TeamChat { Message = "See you there" } });
				RunTeamPage(() => History().Contains("See you there"));
				Assert.Equal("Bob", Content.TeamChatPanel.GetComponentsInChildren<EventHistoryCell>().Single(c => c.Message == "See you there").PlayerName);

				// the leader's team info has the edit button; the edit popup sets the team message
				var info = OpenTeamInfo();
				// The sort key is false only for "Me", so Me comes first and the rest keep their
				// order.
				Assert.Equal(new[] { "Me", "Bob" }, info.GetComponentsInChildren<MemberInfoCell>().Select(m => m.PlayerName).OrderBy(n => n != "Me"));
				info.ButtonList[(int)TeamInfoPopup.ButtonIdx.Edit].onClick.Invoke();
				TeamEditPopup edit = null;
				RunTeamPage(() => (edit = Top<TeamEditPopup>(PopupPanel.PopupTypeEnum.TeamEdit)) != null);
				PlayerLoop.RunFrames(30);
				// A team's name cannot be changed once the team is made; only its message can.
				Assert.False(Input(edit, "TeamName").interactable);
				Input(edit, "TeamMessage").text = "Practice on Sunday";
				edit.ButtonList[(int)TeamEditPopup.ButtonIdx.ConfirmEdit].onClick.Invoke();
				RunTeamPage(() => ContentText("Chat/Message/Viewport/Text") == "Practice on Sunday");
				Assert.Equal("Practice on Sunday", info.transform.Find("Message").GetComponent<UnityEngine.UI.Text>().text);
				Assert.Equal("Practice on Sunday", bobs.ReceiveUntil(RPCMsg.MsgOneofCase.SetTeamMessage).SetTeamMessage.Message);
			}
		}

		// A team member's info, from the team info's member list, races them in a test race as the session's first race.
		[Fact]
		public void ATeamMembersTestRaceRunsAsTheSessionsFirstRace()
		{
			BootToTeamPage();
			CreateTeamFromPage("Speed Kings", "Welcome");
			using (var bobs = new RpcPeer(teams.Port, "bob-secret"))
			{
				bobs.Send(new RPCMsg { JoinTeam = new JoinTeam { TeamId = GameDataManager.PlayerDataManager.TeamId } });
				RunTeamPage(() => History().Any(m => m != null && m.Contains("Bob")));
				var info = OpenTeamInfo();
				info.GetComponentsInChildren<MemberInfoCell>().Single(m => m.PlayerName == "Bob").CellButton.onClick.Invoke();
				PlayerInfoPopup player = null;
				RunTeamPage(() => (player = Top<PlayerInfoPopup>(PopupPanel.PopupTypeEnum.PlayerInfo)) != null);
				PlayerLoop.RunFrames(30);
				player.ButtonList[(int)PlayerInfoPopup.ButtonIdx.RACE].onClick.Invoke();
				game.Until(() => UI.UIFsm.ActiveStateName == "InGame" && RaceManager.Instance.GetComponentsInChildren<CarStatusController>().Length == 2);
				Assert.Equal(RaceMode.TEST_TA, RaceManager.Instance.RaceMode);
			}
		}

		[Fact]
		public void TheLeaderSetsTheTeamEmblem()
		{
			BootToTeamPage();
			CreateTeamFromPage("Speed Kings", "Welcome");
			var before = Content.transform.Find("Chat/Emblem").GetComponent<UnityEngine.UI.Image>().sprite;
			var info = OpenTeamInfo();
			info.ButtonList[(int)TeamInfoPopup.ButtonIdx.Edit].onClick.Invoke();
			TeamEditPopup edit = null;
			RunTeamPage(() => (edit = Top<TeamEditPopup>(PopupPanel.PopupTypeEnum.TeamEdit)) != null);
			PlayerLoop.RunFrames(30);

			// the emblem popup lists the frames first; a frame picked shows on the emblem being set up
			edit.ButtonList[(int)TeamEditPopup.ButtonIdx.EditEmblem].onClick.Invoke();
			EmblemEditPopup emblem = null;
			RunTeamPage(() => (emblem = Top<EmblemEditPopup>(PopupPanel.PopupTypeEnum.EmblemEdit)) != null);
			PlayerLoop.RunFrames(30);
			var frames = emblem.GetComponentsInChildren<OptionCell>();
			Assert.Equal(new[] { "EF001", "EF002", "EF003" }, frames.Select(c => c.icon.name));
			frames[2].CellButton.onClick.Invoke();
			Assert.Equal("EF003", emblem.transform.Find("Emblem/Frame").GetComponent<UnityEngine.UI.Image>().sprite.name);
			emblem.ConfirmEdit();   // its confirm button's call
			PlayerLoop.RunFrames(30);
			edit.ButtonList[(int)TeamEditPopup.ButtonIdx.ConfirmEdit].onClick.Invoke();

			RunTeamPage(() => Content.transform.Find("Chat/Emblem").GetComponent<UnityEngine.UI.Image>().sprite != before);
			var setting = (Dictionary<string, object>)Await<Dictionary<string, object>>(done => TeamManager.GetTeamInfo(GameDataManager.PlayerDataManager.TeamId, (ok, data) => done(data)))["emblem"];
			Assert.Equal("EF003", setting["frame"]);
			// The emblem was created at version 1, and one edit brings it to 2.
			Assert.Equal(2L, Convert.ToInt64(setting["version"]));
			Assert.Contains(TwitchyDynamicLocalizer.Get("EMBLEM_CHANGED"), History());
		}

		[Fact]
		public void TheLeaderApprovesAJoinRequestInTheHistoryWhichShowsAgainOnTheNextVisit()
		{
			BootToTeamPage();
			CreateTeamFromPage("Speed Kings", "Welcome", false);   // not public: joining needs approval
			using (var bobs = new RpcPeer(teams.Port, "bob-secret"))
			{
				bobs.Send(new RPCMsg { JoinTeam = new JoinTeam { TeamId = GameDataManager.PlayerDataManager.TeamId } });
				EventHistoryCell request = null;
				// The join request is the one history cell with three buttons.
				RunTeamPage(() => (request = Content.TeamChatPanel.GetComponentsInChildren<EventHistoryCell>().FirstOrDefault(c => c.CellButtons.Length == 3)) != null);
				Assert.Equal("Bob", request.PlayerName);
				request.CellButtons[1].onClick.Invoke();   // accept
				RunTeamPage(() => ContentText("Chat/Online").EndsWith("/2"));
				Assert.True(bobs.ReceiveUntil(RPCMsg.MsgOneofCase.JoinApproval).JoinApproval.Approved);
				// The request's cell is hidden once it has been answered.
				Assert.False(request.gameObject.activeSelf);
				bobs.Send(new RPCMsg { TeamChat = new TeamChat { Message = "Thanks" } });
				RunTeamPage(() => History().Contains("Thanks"));

				// back to the main page, and to the team page again: the history comes from the server
				GameRun.TapBack();
				// The team field holds a Unity object: once the team page is destroyed, Unity's ==
				// reports it as null. This wait relies on that, and so does the retry loop in
				// OpenTeamPage.
				RunTeamPage(() => UI.UIFsm.ActiveStateName == "Main" && team == null);
				PlayerLoop.RunFrames(30);
				OpenTeamPage();
				RunTeamPage(() => Content.TeamChatPanel.gameObject.activeSelf && History().Contains("Thanks"));
				Assert.Equal("Bob", Content.TeamChatPanel.GetComponentsInChildren<EventHistoryCell>().Single(c => c.Message == "Thanks").PlayerName);
				Assert.Contains(string.Format(TwitchyDynamicLocalizer.Get("JOIN_TEAM_MSG"), "Bob"), History());
			}
		}

		static void Answer(string button)
		{
			Button(PopupController.GetCurrentTopPupup(), "Buttons/" + button).onClick.Invoke();
		}

		[Fact]
		public void AMemberLeavesTheTeamFromItsInfo()
		{
			BootToTeamPage();
			using (var bobs = new RpcPeer(teams.Port, "bob-secret"))
			{
				bobs.Send(new RPCMsg { CreateTeam = new CreateTeam { Name = "Bob's Blue Racers", Emblem = MiniJsonTools.ToJson(EmblemManager.CreateRandomEmblemSetting()), Motd = "Hi" } });
				bobs.ReceiveUntil(RPCMsg.MsgOneofCase.TeamStatus);
				// the recommended teams, shown on the page's first load; joining needs no approval here
				TeamInfoCell cell = null;
				RunTeamPage(() => (cell = Content.SearchPanel.GetComponentsInChildren<TeamInfoCell>().FirstOrDefault()) != null);
				cell.CellButton.onClick.Invoke();
				TeamInfoPopup info = null;
				RunTeamPage(() => (info = Top<TeamInfoPopup>(PopupPanel.PopupTypeEnum.TeamInfo)) != null);
				PlayerLoop.RunFrames(30);
				info.ButtonList[(int)TeamInfoPopup.ButtonIdx.Join].onClick.Invoke();
				RunTeamPage(() => Content.TeamChatPanel.gameObject.activeSelf && ContentText("Chat/Title") == "Bob's Blue Racers");
				while (PopupController.IsShowingPopup) { PopupController.RemoveTopPopup(); PlayerLoop.RunFrames(10); }

				// a member's info has the quit button; quitting asks first
				info = OpenTeamInfo();
				// Me is only a member here, so the info has no edit button.
				Assert.False(info.ButtonList[(int)TeamInfoPopup.ButtonIdx.Edit].gameObject.activeSelf);
				info.ButtonList[(int)TeamInfoPopup.ButtonIdx.Quit].onClick.Invoke();
				RunTeamPage(() => Top<ConfirmPopup>(PopupPanel.PopupTypeEnum.Confirm) != null);
				PlayerLoop.RunFrames(30);
				Answer("Yes");
				RunTeamPage(() => Content.SearchPanel.gameObject.activeSelf && !Content.TeamChatPanel.gameObject.activeSelf);
				Assert.Equal(me.FriendCode, bobs.ReceiveUntil(RPCMsg.MsgOneofCase.PlayerLeft).PlayerLeft.PlayerId);
				// Leaving the team clears the player's team id.
				Assert.True(Util.IsNullOrEmpty(GameDataManager.PlayerDataManager.TeamId));
			}
		}

		// A member's cell in the team info opens their player info; the leader promotes and then kicks them there, after asking.
		[Fact]
		public void TheLeaderPromotesAndKicksAMemberFromTheirPlayerInfo()
		{
			BootToTeamPage();
			CreateTeamFromPage("Speed Kings", "Welcome");
			using (var bobs = new RpcPeer(teams.Port, "bob-secret"))
			{
				bobs.Send(new RPCMsg { JoinTeam = new JoinTeam { TeamId = GameDataManager.PlayerDataManager.TeamId } });
				RunTeamPage(() => ContentText("Chat/Online").EndsWith("/2"));
				var info = OpenTeamInfo();
				info.GetComponentsInChildren<MemberInfoCell>().Single(m => m.PlayerName == "Bob").CellButton.onClick.Invoke();
				PlayerInfoPopup player = null;
				RunTeamPage(() => (player = Top<PlayerInfoPopup>(PopupPanel.PopupTypeEnum.PlayerInfo)) != null);
				PlayerLoop.RunFrames(30);
				Func<PlayerInfoPopup.ButtonIdx, bool> shown = b => player.ButtonList[(int)b].gameObject.activeSelf;
				Assert.Equal("Bob", player.transform.Find("Name").GetComponent<UnityEngine.UI.Text>().text);
				Assert.Equal("Speed Kings", player.transform.Find("Team").GetComponent<UnityEngine.UI.Text>().text);
				Assert.True(shown(PlayerInfoPopup.ButtonIdx.PROMOTE) && shown(PlayerInfoPopup.ButtonIdx.KICK_OUT) && !shown(PlayerInfoPopup.ButtonIdx.DEMOTE));

				player.ButtonList[(int)PlayerInfoPopup.ButtonIdx.PROMOTE].onClick.Invoke();
				Assert.Contains(string.Format(TwitchyDynamicLocalizer.Get("PROMOTE_TO_SUB_LEADER"), "Bob"), TopPopupText());
				Answer("Yes");
				RunTeamPage(() => shown(PlayerInfoPopup.ButtonIdx.DEMOTE));
				Assert.Equal(TwitchyDynamicLocalizer.Get("SUB_LEADER"), player.transform.Find("Position").GetComponent<UnityEngine.UI.Text>().text);
				var promoted = bobs.ReceiveUntil(RPCMsg.MsgOneofCase.PlayerStatusChanged).PlayerStatusChanged;
				// Player and position are joined into one string, so a failure shows both values
				// together.
				Assert.Equal(bob.FriendCode + ":" + (int)TeamManager.MemberStatus.SUB_LEADER, promoted.PlayerId + ":" + promoted.Position);

				player.ButtonList[(int)PlayerInfoPopup.ButtonIdx.KICK_OUT].onClick.Invoke();
				Assert.Contains(string.Format(TwitchyDynamicLocalizer.Get("KICK_OUT_MEMBER"), "Bob"), TopPopupText());
				Answer("Yes");
				RunTeamPage(() => !shown(PlayerInfoPopup.ButtonIdx.KICK_OUT) && ContentText("Chat/Online").EndsWith("/1"));
				Assert.Equal(bob.FriendCode, bobs.ReceiveUntil(RPCMsg.MsgOneofCase.PlayerKicked).PlayerKicked.PlayerId);
				Assert.Equal(new[] { "Me" }, ((List<object>)Await<Dictionary<string, object>>(done => TeamManager.GetTeamInfo(GameDataManager.PlayerDataManager.TeamId, (ok, data) => done(data), true))["members"])
					.Select(m => (string)((Dictionary<string, object>)m)["name"]));
			}
		}

		[Fact]
		public void TheLeaderDisbandsTheTeamOnceItsIdIsTyped()
		{
			BootToTeamPage();
			CreateTeamFromPage("Speed Kings", "Welcome");
			string teamId = GameDataManager.PlayerDataManager.TeamId;
			var info = OpenTeamInfo();
			info.ButtonList[(int)TeamInfoPopup.ButtonIdx.Disband].onClick.Invoke();
			RunTeamPage(() => Top<ConfirmPopup>(PopupPanel.PopupTypeEnum.Confirm) != null);
			PlayerLoop.RunFrames(30);
			Answer("Yes");
			TextInputPopup confirm = null;
			RunTeamPage(() => (confirm = Top<TextInputPopup>(PopupPanel.PopupTypeEnum.TextInput)) != null);
			PlayerLoop.RunFrames(30);
			// The disband goes ahead only when the id is typed with its "#".
			confirm.InputText = "#" + teamId;
			Answer("Yes");
			RunTeamPage(() => Content.SearchPanel.gameObject.activeSelf && !Content.TeamChatPanel.gameObject.activeSelf);
			Assert.Null(Top<TeamInfoPopup>(PopupPanel.PopupTypeEnum.TeamInfo));
			var table = Await<Dictionary<string, object>>(done => ServerCommManager.GetTeamRankingTable((ok, data) => done(data)));
			// The team was the only one, so the ranking table is empty after the disband.
			Assert.Empty((List<object>)table["data"]);
		}

		// The menu's social button opens the society page, whose buttons lead to the friends, the team and the ranks; back
		// from each, and from the society page itself, goes to the main page.
		[Fact]
		public void TheSocietyPageLeadsToTheFriendsTheTeamAndTheRanks()
		{
			BootToMain();
			var pages = new[] { "Friends", "Guild", "Ranks" };   // the page's buttons, in order
			// The bound includes pages.Length. On the last pass the society page is opened and
			// backed out of directly, so it gets four passes for three buttons.
			for (int i = 0; i <= pages.Length; i++)   // the team page is left before its content loads (no team server here)
			{
				UIPanelView society = null;
				for (int tries = 0; society == null && tries < 5; tries++)
				{
					GameRun.PutAwayHomeScreenMessages();
					UI.GetPanelView(MainUIController.PanelViewID.ShortcutMenu).ButtonList[(int)MenuShortcut.MenuBtnIdx.SOCIAL].onClick.Invoke();
					// The wait ends on either the society page or a popup. A popup is put away at
					// the start of the next try.
					GameRun.RunUntil(() => (society = UI.GetPanelView(MainUIController.PanelViewID.Society)) != null && !UI.AnyViewPlayingAnimation() || PopupController.IsShowingPopup);
				}
				Assert.Equal("Society", UI.UIFsm.ActiveStateName);
				if (i < pages.Length)
				{
					society.ButtonList[i].onClick.Invoke();
					// This lambda is only evaluated inside Until, while i still holds this pass's
					// index.
					game.Until(() => UI.UIFsm.ActiveStateName == pages[i] && UI.GetPanelView(MainUIController.PanelViewID.Society) == null);
					PlayerLoop.RunFrames(30);
					while (PopupController.IsShowingPopup) { PopupController.RemoveTopPopup(); PlayerLoop.RunFrames(10); }
				}
				GameRun.TapBack();   // each goes back to the main page
				game.Until(() => UI.UIFsm.ActiveStateName == "Main" && !UI.AnyViewPlayingAnimation());
			}
		}

		const string Emblem = "{\"version\":1,\"frame\":\"EF001\",\"frame_color\":0,\"pattren\":\"EP001\",\"pattren_color\":0,\"core\":\"EC001\",\"core_color\":0,\"logogram\":\"A\"}";

		// Me and Bob lead their own teams (Me's on its own device session), and Me opens the PvP page's rewards.
		PvpRewardPopPanel OpenRewardsWithTeams()
		{
			BootToMain(() => {
				game.Server.PvpRecords[me.Id] = new GameServer.PvpRecord { RankingPts = 120, Wins = 3, Losses = 1 };
				game.Server.PvpRecords[bob.Id] = new GameServer.PvpRecord { RankingPts = 300, Wins = 6, Losses = 3 };
				// Me's second session, used only for the team peer below.
				lock (game.Server.Sessions) game.Server.Sessions["me-secret"] = me.Id;
				StartTeams(0);
				// Each leader makes its team over a peer of its own and waits for the team status.
				// The peer is then disposed.
				foreach (var leader in new[] { "me-secret", "bob-secret" })
					using (var peer = new RpcPeer(teams.Port, leader))
					{
						peer.Send(new RPCMsg { CreateTeam = new CreateTeam { Name = leader == "me-secret" ? "Speed Kings" : "Blue Racers", Emblem = Emblem, Motd = "Hi" } });
						peer.ReceiveUntil(RPCMsg.MsgOneofCase.TeamStatus);
					}
			});
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CHAMPION);
			game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.MapMenu) != null && UI.GetPanelView(MainUIController.PanelViewID.MapMenu).IsPanelShown);
			PlayerLoop.RunFrames(60);
			UI.GetPanelView(MainUIController.PanelViewID.MapMenu).ButtonList[1].onClick.Invoke();
			PvpPanel pvp = null;
			// A non-empty ready label shows the PvP page has its data.
			game.Until(() => (pvp = (PvpPanel)UI.GetPanelView(MainUIController.PanelViewID.Pvp)) != null && pvp.IsPanelShown && pvp.ReadyButtonLable.text != "");
			PlayerLoop.RunFrames(60);
			pvp.ButtonList[1].onClick.Invoke();   // the rewards
			PvpRewardPopPanel rewards = null;
			// Waiting for more than one record means both players are on the board.
			game.Until(() => (rewards = (PvpRewardPopPanel)UI.GetPanelView(MainUIController.PanelViewID.PvpReward)) != null && rewards.GetComponentsInChildren<PlayerRecordCell>().Length > 1);
			return rewards;
		}

		// The rewards' team tab: the player's own team, then every team by its members' points, as the server ranks them.
		[Fact]
		public void TheRewardsTeamTabShowsThePlayersTeamAndTheTeamRankings()
		{
			var rewards = OpenRewardsWithTeams();
			Button(rewards, "Body/Tabs/Team").onClick.Invoke();
			var own = rewards.transform.Find("Body/Contents/Team/Player").GetComponent<TeamInfoCell>();
			game.Until(() => own.TeamName == "Speed Kings" && rewards.transform.Find("Body/Contents/Team/List").GetComponentsInChildren<TeamInfoCell>().Length == 2);
			// Me is the team's only member, so it has Me's 120 points.
			Assert.Equal("120", own.PvpPoint);
			Assert.Equal("1/25", own.MemberCount);
			Assert.True(own.IsPlayerTeam);
			var rows = rewards.transform.Find("Body/Contents/Team/List").GetComponentsInChildren<TeamInfoCell>();
			// The teams are ranked by their members' points: Bob's team with 300 comes before Me's
			// with 120, so the player's own team is second.
			Assert.Equal(new[] { "Blue Racers:300", "Speed Kings:120" }, rows.Select(r => r.TeamName + ":" + r.PvpPoint));
			Assert.Equal(new[] { false, true }, rows.Select(r => r.IsPlayerTeam));
			// The own-team cell repeats that place, rank 2.
			Assert.Equal(string.Format(TwitchyDynamicLocalizer.Get("RANK_NO"), 2), own.TeamRank);

			// back (once the loader is gone) closes the rewards onto the PvP page
			game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.Loader) == null);
			GameRun.TapBack();
			game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.PvpReward) == null);
			Assert.Equal("Pvp", UI.UIFsm.ActiveStateName);
		}

		// A rank in the rewards' leaderboard opens that player's info: their profile, team and place in it, and their car.
		[Fact]
		public void ARankOpensThePlayersProfileTeamAndCar()
		{
			var rewards = OpenRewardsWithTeams();
			var bobsRow = rewards.transform.Find("Body/Contents/Top/List").GetComponentsInChildren<PlayerRecordCell>().Single(c => c.PlayerName == "Bob");
			bobsRow.HomeButton.onClick.Invoke();
			PlayerInfoPopup player = null;
			game.Until(() => (player = (PlayerInfoPopup)PopupController.GetTopPupup(PopupPanel.PopupTypeEnum.PlayerInfo)) != null);
			PlayerLoop.RunFrames(30);
			Func<string, string> text = path => player.transform.Find(path).GetComponent<UnityEngine.UI.Text>().text;
			Assert.Equal(new[] { "Bob", "ID:" + bob.FriendCode, "Blue Racers", TwitchyDynamicLocalizer.Get("LEADER") }, new[] { "Name", "Id", "Team", "Position" }.Select(text));
			Assert.True(player.ButtonList[(int)PlayerInfoPopup.ButtonIdx.ADD_FRIEND].gameObject.activeSelf);   // not a friend yet

			// the car: Bob's main car, its stats beside the player's, its parts' icons, and the car room's model built as it
			var car = bob.Cars.Cast<Dictionary<string, object>>().Single(c => Equals(c["carId"], bob.Info["carId"]));
			Assert.Equal(car.Values.OfType<Dictionary<string, object>>().Select(p => (string)p["partId"]).OrderBy(p => p), player.TargetRaceCarData.partsDict.Values.Select(p => p.partsId).OrderBy(p => p));
			Assert.Equal(player.TargetRaceCarData.Name, text("CarData/Name"));
			Assert.True(player.transform.Find("CarData/DiffGraph").gameObject.activeSelf);
			Assert.All(player.TargetRaceCarData.partsDict.Keys, part => Assert.NotNull(player.transform.Find("Parts/" + part + "/Icon").GetComponent<UnityEngine.UI.Image>().sprite));
		}

		[Fact]
		public void TheRanksShowTheLeaderboardFromTheServer()
		{
			Boot();
			// Bob's 300 points rank him first and Me's 120 rank Me second.
			var board = Await<List<object>>(done => GameDataManager.PvpDataManager.GetLeaderboard("pvp_s1", (ok, list) => done(list)));
			var rows = board.Select(r => new PlayerData((Dictionary<string, object>)r)).ToList();
			Assert.Equal(new[] { "Bob", "Me" }, rows.Select(r => r.Name));
			Assert.Equal(new[] { 1, 2 }, rows.Select(r => r.Rank));
			Assert.Equal(120, rows[1].RankingPoint);
			var cell = UnityEngine.Object.Instantiate(Resources.Load<RankCell>("Prefabs/UI/Cell/RankCell"));
			cell.AcceptSetData(rows[0]);
			// Bob's row in the cell shows his name, level 1 and his 300 points.
			Assert.Equal(new[] { "Bob", "LV 1", "300" }, cell.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text));
		}

		// The time attack's leaderboard is its own event's: Bob's best time there (not his PvP points), from its page.
		[Fact]
		public void TheTimeAttacksLeaderboardRanksItsBestTimes()
		{
			BootToMain(() => game.Server.PvpRecords[bob.Id] = new GameServer.PvpRecord { RankingPts = 300, Wins = 6, Losses = 3 });
			// Bob registers for the time attack event, starts a race and posts its result.
			As("bob-secret", "POST", "race/ranked/ta_s1/register");
			var raceId = (string)As("bob-secret", "POST", "race/ranked/ta_s1/race")["raceId"];
			// The result's data is a JSON string inside the JSON body. A time of 29500 ms shows on
			// the board as "00:29.500".
			As("bob-secret", "POST", "race/ranked/ta_s1/race/" + raceId, "{\"rank\":1,\"pos\":1,\"data\":\"{\\\"time\\\":29500}\"}");
			GameRun.TapMenu(MenuShortcut.MenuBtnIdx.CHAMPION);
			game.Until(() => UI.GetPanelView(MainUIController.PanelViewID.MapMenu) != null && UI.GetPanelView(MainUIController.PanelViewID.MapMenu).IsPanelShown);
			PlayerLoop.RunFrames(60);
			UI.GetPanelView(MainUIController.PanelViewID.MapMenu).ButtonList[4].onClick.Invoke();
			TimeAttackPanel ta = null;
			game.Until(() => (ta = (TimeAttackPanel)UI.GetPanelView(MainUIController.PanelViewID.TimeAttack)) != null && ta.IsPanelShown && ta.ReadyButtonLable.text != "");
			PlayerLoop.RunFrames(60);
			ta.ButtonList[(int)TimeAttackPanel.ButtonAction.Leaderboard].onClick.Invoke();
			PvpRewardPopPanel board = null;
			game.Until(() => (board = (PvpRewardPopPanel)UI.GetPanelView(MainUIController.PanelViewID.PvpReward)) != null && board.transform.Find("Body/Contents/Top/List/Content").childCount > 0);
			var rows = board.transform.Find("Body/Contents/Top/List/Content").GetComponentsInChildren<PlayerRecordCell>();
			// Only Bob raced this event, so his row alone shows, with his time and not his 300 PvP
			// points.
			Assert.Equal(new[] { "Bob 00:29.500" }, rows.Select(r => r.PlayerName + " " + r.Time));
		}
	}
}

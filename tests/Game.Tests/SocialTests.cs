// Issue #11: friends, teams' REST side and rankings, from the booted game against the server stand-in.
// The game's player is "Me"; Bob and Carl are other players, who act on the server directly (their own clients).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SocialTests : EngineTest
	{
		readonly GameRun game = new GameRun();
		GameServer.Profile me, bob, carl;

		public override void Dispose() { base.Dispose(); game.Dispose(); }

		// Boots the game and signs Me in (the session the sign-in would have set), with Bob and Carl on the server.
		void Boot(int myExp = 0)
		{
			Assert.True(game.Boot());
			me = game.Server.AddProfile(new GameServer.Profile { Id = "P-ME", FriendCode = "ME0001", Name = "Me", Exp = myExp, RankingPts = 120, Total = 4 }, "me-secret");
			bob = game.Server.AddProfile(new GameServer.Profile { Id = "P-BOB", FriendCode = "BOB002", Name = "Bob", Exp = 1000, RankingPts = 300, Total = 9,
				Car = new Dictionary<string, object> { { "id", "CAR002" } } }, "bob-secret");
			carl = game.Server.AddProfile(new GameServer.Profile { Id = "P-CARL", FriendCode = "CARL03", Name = "Carl", Exp = 100, RankingPts = 0, Total = 0 }, "carl-secret");
			typeof(ServerCommManager).GetField("sessionSecret", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(UnityEngine.Object.FindObjectOfType<ServerCommManager>(), "me-secret");
			GameDataManager.PlayerDataManager.SetFriendCode(me.FriendCode);
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainUI"));
			PlayerLoop.RunFrames(2);
			// the player info bar and the title bar, as the loading before the main page sets them
			var ui = MainUIController.Instance;
			MainUIController.MenuPair.SetPlayerInfo((PlayerInfoBar)ui.AddPanelView(MainUIController.PanelViewID.PlayerInfo));
			ui.SetMenuShortcut((MenuShortcut)ui.AddPanelView(MainUIController.PanelViewID.ShortcutMenu));
			PlayerLoop.RunFrames(2);
		}

		// Another player's call, as their own client makes it.
		Dictionary<string, object> As(string secret, string method, string path, string body = "")
		{
			var request = new GameServer.Request { Method = method, Path = path, Body = body };
			request.Headers["Authorization"] = "TFTK " + secret + ":1";
			if (body.Length > 0) request.Json = (Dictionary<string, object>)MiniJSON.Json.Deserialize(body);
			var response = game.Server.Dispatch(request);
			var text = System.Text.Encoding.UTF8.GetString(response.Body);
			var value = MiniJSON.Json.Deserialize(text);
			return value as Dictionary<string, object> ?? new Dictionary<string, object> { { "list", value } };
		}

		List<string> FriendNamesOf(string secret)
		{
			return ((List<object>)As(secret, "GET", "social/friends")["list"]).Select(f => (string)((Dictionary<string, object>)((Dictionary<string, object>)f)["profile"])["name"]).ToList();
		}

		// Waits for a callback's answer from the server.
		static T Await<T>(Action<Action<T>> call)
		{
			bool done = false;
			T answer = default(T);
			call(a => { answer = a; done = true; });
			Assert.True(GameRun.RunUntil(() => done), "No answer from the server");
			return answer;
		}

		string TopPopupText()
		{
			GameRun.RunUntil(() => PopupController.IsShowingPopup);
			PlayerLoop.RunFrames(5);
			var popup = PopupController.GetCurrentTopPupup();
			return string.Join("|", popup.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text));
		}

		static List<FriendInfoCell> Cells(SocialFriendPanel panel)
		{
			return panel.GetComponentsInChildren<FriendInfoCell>(true).Where(c => c.gameObject.activeSelf).ToList();
		}

		[Fact]
		public void TheFriendPageShowsTheFriendsFromTheServer()
		{
			Boot();
			game.Server.Befriend(me.Id, bob.Id, DateTime.UtcNow.AddDays(-2));
			As("me-secret", "POST", "social/requests", "{\"friendCode\": \"CARL03\"}");
			var ui = MainUIController.Instance;
			ui.MoveToAction("FRIEND");
			SocialFriendPanel panel = null;
			Assert.True(GameRun.RunUntil(() => (panel = (SocialFriendPanel)ui.GetPanelView(MainUIController.PanelViewID.SocialFriend)) != null && panel.DataReady));
			PlayerLoop.RunFrames(5);
			Assert.Equal("Friends", ui.UIFsm.ActiveStateName);
			Assert.Equal(new[] { "Carl", "Bob" }, Cells(panel).Select(c => c.PlayerName));
			Assert.Equal("1/11", panel.transform.Find("Body/FriendCount").GetComponent<UnityEngine.UI.Text>().text);
		}

		[Fact]
		public void FriendsAreFoundAskedAcceptedAndRemovedOnBothLists()
		{
			Boot();
			var social = GameDataManager.SocialManager;
			var found = Await<Dictionary<string, object>>(done => social.SearchPlayerByFriendCode("BOB002", (ok, data) => done(data)));
			Assert.Equal("Bob", found["name"]);

			Assert.True(Await<bool>(done => social.UpdateFirendList(done)));
			Assert.True(Await<bool>(done => social.SendFriendRequest("BOB002", done)));
			Assert.True(social.IsRequestSent("BOB002"));
			var bobsRequests = (List<object>)As("bob-secret", "GET", "social/requests")["received"];
			var fromMe = (Dictionary<string, object>)bobsRequests.Single();
			Assert.Equal("Me", ((Dictionary<string, object>)fromMe["profile"])["name"]);

			// Bob accepts; Carl asks Me, and Me accepts through the game
			As("bob-secret", "POST", "social/requests/" + fromMe["requestId"]);
			As("carl-secret", "POST", "social/requests", "{\"friendCode\": \"ME0001\"}");
			Assert.True(Await<bool>(done => social.GetFriendRequests(done)));
			Assert.True(social.IsRequestReceived("CARL03"));
			Assert.True(Await<bool>(done => social.AcceptFriendRequest("CARL03", done)));
			Assert.True(Await<bool>(done => social.GetFriendList(done)));
			Assert.Equal(new[] { "BOB002", "CARL03" }, social.FriendList.Keys.OrderBy(k => k));
			Assert.Equal("CAR002", ((Dictionary<string, object>)((Dictionary<string, object>)social.GetFriendData("BOB002")["profile"])["car"])["id"]);
			Assert.Equal(new[] { "Me" }, FriendNamesOf("bob-secret"));
			Assert.Equal(new[] { "Me" }, FriendNamesOf("carl-secret"));

			Assert.True(Await<bool>(done => social.RemoveFriend("BOB002", string.Empty, done)));
			Assert.False(social.HasFriendData("BOB002"));
			Assert.Empty(FriendNamesOf("bob-secret"));
			Assert.True(Await<bool>(done => social.GetFriendList(done)));
			Assert.Equal(new[] { "CARL03" }, social.FriendList.Keys);
		}

		[Fact]
		public void AnUnknownCodeAndAFullFriendListGetTheirMessages()
		{
			Boot(myExp: 0); // level 1: 11 friends at most
			var social = GameDataManager.SocialManager;
			Assert.True(Await<bool>(done => social.UpdateFirendList(done)));
			var unknown = As("me-secret", "GET", "players/NOBODY");
			Assert.Equal("SRVERR_IDNOTFOUND", unknown["error"]);
			bool? searched = null;
			social.SearchPlayerByFriendCode("NOBODY", (ok, data) => searched = ok);
			Assert.Contains("SEARCH_FRIENDS_FAIL", TopPopupText());

			PopupController.RemoveAllPopup();
			for (int i = 0; i < 11; i++)
			{
				var other = game.Server.AddProfile(new GameServer.Profile { Id = "P-" + i, FriendCode = "F" + i, Name = "Friend " + i }, "s" + i);
				As("s" + i, "POST", "social/requests", "{\"friendCode\": \"ME0001\"}");
			}
			Assert.True(Await<bool>(done => social.GetFriendRequests(done)));
			for (int i = 0; i < 11; i++)
				Assert.True(Await<bool>(done => social.AcceptFriendRequest("F" + i, done)));
			var full = As("me-secret", "POST", "social/requests", "{\"friendCode\": \"BOB002\"}");
			Assert.Equal("SRVERR_FRIENDLIMIT", full["error"]);
			social.SendFriendRequest("BOB002", ok => { });
			Assert.Contains("SEND_REQUESTS_FAIL", TopPopupText());
		}

		// SocialManager's rules for where a player stands with the player: self, friend, pending (they asked), sent
		// (the player asked) or a stranger; and which call a tap on "add" or "remove" makes in each case.
		[Fact]
		public void SocialManagerSortsPlayersByTheirFriendState()
		{
			Boot();
			var social = GameDataManager.SocialManager;
			var dave = game.Server.AddProfile(new GameServer.Profile { Id = "P-DAVE", FriendCode = "DAVE04", Name = "Dave" }, "dave-secret");
			As("bob-secret", "POST", "social/requests", "{\"friendCode\": \"ME0001\"}");
			As("carl-secret", "POST", "social/requests", "{\"friendCode\": \"ME0001\"}");
			As("me-secret", "POST", "social/requests/" + ((Dictionary<string, object>)((List<object>)As("me-secret", "GET", "social/requests")["received"]).Last())["requestId"]);
			As("me-secret", "POST", "social/requests", "{\"friendCode\": \"DAVE04\"}");

			Assert.Equal(new[] { "Carl" }, FriendNamesOf("me-secret"));
			Func<string, string> mode = code => Await<string>(done => social.CheckFirendMode(code, done));
			Assert.Equal("SELF", mode("ME0001"));
			Assert.Equal("SELF", mode(""));
			Assert.Equal("FRIEND", mode("CARL03"));
			Assert.Equal("PENDING", mode("BOB002"));
			Assert.Equal("SENT", mode("DAVE04"));
			Assert.Equal("PLAYER", mode("NOBODY"));

			// random players leave out the player, friends and both kinds of request
			var eve = game.Server.AddProfile(new GameServer.Profile { Id = "P-EVE", FriendCode = "EVE005", Name = "Eve" });
			social.DeserializeRandomPlayerList(new List<object> { "ME0001", "CARL03", "BOB002", "DAVE04", "EVE005" }
				.Select(c => (object)new Dictionary<string, object> { { "friendCode", c } }).ToList());
			Assert.Equal(new[] { "EVE005" }, social.RandomPlayerList.Keys);

			// "add" accepts a pending request; "remove" withdraws a sent one
			Assert.True(Await<bool>(done => social.SendRequestOrAcceptFriend("BOB002", done)));
			Assert.True(Await<bool>(done => social.GetFriendList(done))); // the list is kept for 20 s; the friend page fetches it anew
			Assert.Equal("FRIEND", mode("BOB002"));
			Assert.True(Await<bool>(done => social.RejectRequesOrRemoveFriend("DAVE04", done)));
			Assert.Empty((List<object>)As("dave-secret", "GET", "social/requests")["received"]);
			Assert.Equal("PLAYER", mode("DAVE04"));
		}

		[Fact]
		public void TheLeaderboardRanksPlayersByTheirPoints()
		{
			Boot();
			var board = Await<List<object>>(done => GameDataManager.PvpDataManager.GetLeaderboard("PVP01", (ok, list) => done(list)));
			var rows = board.Select(r => new PlayerData((Dictionary<string, object>)r)).ToList();
			Assert.Equal(new[] { "Bob", "Me" }, rows.Select(r => r.Name));
			Assert.Equal(new[] { 1, 2 }, rows.Select(r => r.Rank));
			Assert.Equal(120, rows[1].RankingPoint);

			var cell = new GameObject("RankCell").AddComponent<RankCell>();
			foreach (var field in new[] { "nameText", "levelText", "rankingPointText" })
				typeof(RankCell).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cell, new GameObject(field).AddComponent<UnityEngine.UI.Text>());
			cell.AcceptSetData(rows[0]);
			Assert.Equal("300", ((UnityEngine.UI.Text)typeof(RankCell).GetField("rankingPointText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cell)).text);
		}
	}
}

using UnityEngine;
using Xunit;
using Xunit.Abstractions;
namespace Game.Tests {
public class ZZSigninDebug : EngineTest {
	readonly ITestOutputHelper o; public ZZSigninDebug(ITestOutputHelper o) { this.o = o; }
	[Fact] public void Fb() {
		using (var run = new GameRun()) {
			Assert.True(run.Boot());
			GameRun.RunUntil(() => MainUIController.Instance != null && MainUIController.Instance.UIFsm.ActiveStateName == "Title" && MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Title) != null && MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Title).IsPanelShown);
			GameLocalSaveManager.SavePlayerLocalData("TOS_VERSION", GlobalSettings.tosVersion);
			MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Title).ButtonList[5].onClick.Invoke();
			for (int i = 0; i < 60; i++) {
				var v = MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.Loader);
				o.WriteLine(i + " " + MainUIController.Instance.UIFsm.ActiveStateName + " loader=" + (v == null ? "null" : v.IsPanelShown + "/" + v.gameObject.activeSelf) + " popup=" + (PopupController.IsShowingPopup ? PopupController.GetCurrentTopPupup().name + ":" + PopupController.GetCurrentTopPupup().transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text : "-"));
				PlayerLoop.Frame();
			}
			lock (run.Log) foreach (var l in run.Log) if (!l.StartsWith("Loading")) o.WriteLine("LOG " + l);
		}
	}
}}

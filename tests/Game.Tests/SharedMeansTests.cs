using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The means that every job's path rests on: the host's commands as a player's touches, the
	// scene loads, NGUI's centring and the JSON forms that the game's code compares and parses.
	public class SharedMeansTests
	{
		[Fact]
		public void SendReadsEachArgumentAsItsParametersType()
		{
			GameRun.NewPlayerToHome("Tester");
			GameObject panel = GameObject.Find("UI Root/HomePanel(Clone)");
			panel.GetComponent<UIPanel>().depth = 7;

			GameRun.Run("send MessageBoxPanel Show Notice Two words", "send Navigation GoTo Menu",
				"send GameManager LoadApWarningPanel UI Root/HomePanel(Clone)", "wait 1");

			Assert.Equal("Notice", MessageBoxPanel.instance.Caption.text);
			Assert.Equal("Two words", MessageBoxPanel.instance.Message.text);
			Assert.Equal(Navigation.GamePage.Menu, Navigation.instance.Current);
			Assert.Equal(8, GameObject.Find("UI Root/ApWarningPanel(Clone)").GetComponent<UIPanel>().depth);
		}

		[Fact]
		public void PathsPickTheNthOfOneNameAndClicksSkipDisabledButtons()
		{
			EngineHost.Reset();
			GameObject rows = new GameObject("Rows");
			for (int i = 0; i < 2; i++) {
				GameObject row = new GameObject("Row");
				row.transform.parent = rows.transform;
				row.AddComponent<UIInput>();
			}
			int clicks = 0;
			GameObject button = new GameObject("Button");
			button.AddComponent<UIButton>().isEnabled = false;
			UIEventListener.Get(button).onClick = go => clicks++;

			string output = GameRun.Run("type Rows/Row#2 second", "click Button");
			button.GetComponent<UIButton>().isEnabled = true;
			GameRun.Run("click Button");

			Assert.Equal("", rows.transform.GetChild(0).GetComponent<UIInput>().value);
			Assert.Equal("second", rows.transform.GetChild(1).GetComponent<UIInput>().value);
			Assert.Contains("disabled: Button", output);
			Assert.Equal(1, clicks);
		}

		[Fact]
		public void AMissingSceneKeepsTheCurrentOne()
		{
			GameRun.Start(GameRun.NewPrefsFile());
			GameRun.Run("wait 8");

			Application.LoadLevelAsync("NoSuchScene");
			GameRun.Run("frames 2");

			Assert.Equal("Splash Screen", Application.loadedLevelName);
			Assert.NotNull(GameObject.Find("LoginPanel"));
		}

		[Fact]
		public void CentringRegistersItselfAndCentresOnTheNearestChild()
		{
			EngineHost.Reset();
			UIScrollView view = new GameObject("ScrollView").AddComponent<UIScrollView>();
			GameObject grid = new GameObject("Grid");
			grid.transform.parent = view.transform;
			foreach (float y in new[] { 300f, 10f, -200f }) {
				GameObject page = new GameObject("Page" + y);
				page.transform.parent = grid.transform;
				page.transform.localPosition = new Vector3(0f, y, 0f);
			}
			UICenterOnChild center = grid.AddComponent<UICenterOnChild>();

			EngineHost.Frame();

			Assert.Same(center, view.centerOnChild);
			Assert.Equal("Page10", center.centeredObject.name);
		}

		[Fact]
		public void EmptyNodesPrintAsTheGameComparesThemAndInnerQuotesStayInTheText()
		{
			JSONNode data = JSON.Parse("{\"army\":[[],{},{\"hp\":\"1\"}],\"text\":\"You are \"Novice\" the weakest job\"}");

			Assert.Equal("[  ]", data["army"][0].ToString());
			Assert.Equal("{  }", data["army"][1].ToString());
			Assert.Equal("{\"hp\":\"1\"}", data["army"][2].ToString());
			Assert.Equal("You are \"Novice\" the weakest job", data["text"].Value);
		}
	}
}

/*
 * Drives the profile and ranking pages through TestHost clicks while a LocalApi answers the PHP
 * paths each test registers, then checks labels and grid rows. Each LocalApi lives inside a using
 * block, so GAME_API_BASE is restored when the test ends. Every test finishes by requiring
 * Engine.Errors to be empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The profile and ranking pages, opened from the main menu after login, with their lists loaded
/// from a web API served on this machine (GAME_API_BASE pointing at a local listener).
/// </summary>
public class ProfileRankingTests
{
	const string Records = "{\"records\":["
		+ "{\"room\":\"r1\",\"pid1\":18000123,\"pid2\":2002,\"p1_result\":\"W\",\"p1_coin_change\":900,\"p1_coins\":10900,\"p2_coin_change\":-1000,\"p2_coins\":4000,\"reason\":\"nor_end\",\"zone\":\"ER1\",\"ratio\":1,\"created\":\"2024-05-02 21:10\",\"duration\":125,\"p1_rank_point\":1512,\"p1_rank_change\":12,\"p2_rank_point\":1388,\"p2_rank_change\":-12},"
		+ "{\"room\":\"r2\",\"pid1\":3003,\"pid2\":18000123,\"p1_result\":\"W\",\"p1_coin_change\":1800,\"p1_coins\":22800,\"p2_coin_change\":-2000,\"p2_coins\":10000,\"reason\":\"resign\",\"zone\":\"NR1\",\"ratio\":2,\"created\":\"2024-05-02 20:41\",\"duration\":48,\"p1_rank_point\":1720,\"p1_rank_change\":10,\"p2_rank_point\":1500,\"p2_rank_change\":-10},"
		+ "{\"room\":\"r3\",\"pid1\":18000123,\"pid2\":2002,\"p1_result\":\"D\",\"p1_coin_change\":0,\"p1_coins\":10900,\"p2_coin_change\":0,\"p2_coins\":4000,\"reason\":\"nor_draw\",\"zone\":\"ER1\",\"ratio\":1,\"created\":\"2024-05-02 19:30\",\"duration\":300,\"p1_rank_point\":1500,\"p1_rank_change\":0,\"p2_rank_point\":1400,\"p2_rank_change\":0}]}";

	/// <summary>
	/// Lists keyed by ranking type. There is no "3" key, which is what the empty third tab relies
	/// on. Only type 2 rows carry v2 and v3.
	/// </summary>
	const string Rankings = "{\"1\":[{\"rank\":1,\"nick\":\"Tiger\",\"v1\":1250000},{\"rank\":2,\"nick\":\"Horse\",\"v1\":980000}],"
		+ "\"2\":[{\"rank\":1,\"nick\":\"General\",\"v1\":812,\"v2\":40,\"v3\":205}],"
		+ "\"5\":[{\"rank\":1,\"nick\":\"General\",\"v1\":2480}]}";

	/// <summary>
	/// Reads the name or date label of each row under the grid, in child order. Profile rows yield
	/// dates and ranking rows yield nicks, so the array length is the row count.
	/// </summary>
	static string[] Rows(string grid)
	{
		return TestHost.Find(grid).GetComponentsInChildren<UILabel>().Where(l => l.name == "lblName" || l.name == "lblDate").Select(l => l.text).ToArray();
	}

	[Fact]
	public void ProfileListsMyGamesWithTotalsAndAnInfoButtonOpensTheGame()
	{
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/get_records.php", Records } }))
		{
			TestHost.StartLoggedIn();
			TestHost.Click("GUIMainMenu", "BtnProfileClicked");

			// Asked stores path plus query, so this checks that the logged-in id was sent as i.
			Assert.Contains("/dark_chess/get_records.php?i=18000123", api.Asked);
			Assert.Equal(new[] { "2024-05-02 21:10", "2024-05-02 20:41", "2024-05-02 19:30" }, Rows("GUIProfile/gridGameRecords"));
			// The second game is read from my side as player 2: p1's win is my loss.
			Assert.Equal("lose", TestHost.Label("GUIProfile/gridGameRecords/Record01/lblStatus"));
			Assert.Equal("1win 1lose 1draw", TestHost.Label("GUIProfile/lblTotalRecords"));
			// A negative sum is wrapped in a red colour tag, with a thousands separator.
			Assert.Equal("[FF0000]-1,100[-]", TestHost.Label("GUIProfile/lblTotalCoinChange"));
			// A positive sum gets a blue tag and an explicit plus sign.
			Assert.Equal("[0000FF]+2[-]", TestHost.Label("GUIProfile/lblTotalRankPointChange"));

			TestHost.Click("GUIProfile/gridGameRecords/Record01", "BtnInfoClicked");
			Assert.True(TestHost.Find("DialogGameRecordDetail").activeInHierarchy);
			Assert.Equal("2024-05-02 20:41", TestHost.Label("DialogGameRecordDetail/lblDate"));
			Assert.Equal("3003", TestHost.Label("DialogGameRecordDetail/lblOpponentName"));
			// The eat-ratio room's note is for a win there, not for the draw shown after it.
			TestHost.Click("GUIProfile/gridGameRecords/Record00", "BtnInfoClicked");
			Assert.True(TestHost.Find("DialogGameRecordDetail/goLblNoteEatAddRoom").activeSelf);
			// The detail dialog is reused between rows, so the note shown for Record00 must be
			// hidden again for the draw.
			TestHost.Click("GUIProfile/gridGameRecords/Record02", "BtnInfoClicked");
			Assert.Equal("draw", TestHost.Label("DialogGameRecordDetail/lblStatus"));
			Assert.False(TestHost.Find("DialogGameRecordDetail/goLblNoteEatAddRoom").activeSelf);

			// Back and in again: the rows and totals are rebuilt, not added to the old ones.
			TestHost.Click("GUIProfile", "BtnBackClicked");
			Assert.True(TestHost.Find("GUIMainMenu").activeInHierarchy);
			TestHost.Click("GUIMainMenu", "BtnProfileClicked");
			// Three rows rather than six show that the grid is cleared before it is refilled.
			Assert.Equal(3, Rows("GUIProfile/gridGameRecords").Length);
			Assert.Equal("1win 1lose 1draw", TestHost.Label("GUIProfile/lblTotalRecords"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void APickedPhotoIsUploadedSavedScaledAndReloadedOnTheMainMenu()
	{
		// get_photo.php returns the number that becomes part of the photo file name.
		// save_photo.php only needs to answer 200 with an empty body.
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/get_photo.php", "4" }, { "/dark_chess/save_photo.php", "" } }))
		{
			TestHost.StartLoggedIn();
			TestHost.Click("GUIMainMenu", "BtnProfileClicked");
			string picked = Path.Combine(Application.persistentDataPath, "picked.png");
			// A 400x300 PNG without an alpha channel stands for the file the player picked.
			File.WriteAllBytes(picked, BigGustave.PngBuilder.Create(400, 300, false).Save());
			TestHost.Click("GUIProfile", "OnPhotoPicked", picked);

			// The photo id is my id and get_photo.php's number; the upload carries the PNG.
			Assert.Contains(api.Asked, a => a.StartsWith("/dark_chess/save_photo.php ") && a.Contains("18000123_4.png") && a.Contains("IHDR"));
			// The photo is stored in the photo folder under a dot-prefixed name. It comes out
			// 200x200 although the picked image was 400x300, so neither side keeps the original
			// aspect ratio.
			BigGustave.Png saved = BigGustave.Png.Open(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "photo", ".18000123_4.png")));
			Assert.Equal(new[] { 200, 200 }, new[] { saved.Width, saved.Height });
			Assert.Equal(200, TestHost.Find("GUIProfile/imgPhoto").GetComponent<UITexture>().mainTexture.width);

			TestHost.Click("GUIProfile", "BtnBackClicked");
			// The main menu reloads the same scaled photo after Back.
			Texture menuPhoto = TestHost.Find("GUIMainMenu/imgPhoto").GetComponent<UITexture>().mainTexture;
			Assert.Equal(new[] { 200, 200 }, new[] { menuPhoto.width, menuPhoto.height });
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void RankingShowsTheRowsOfEachTypeByTab()
	{
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/get_ranking.php", Rankings } }))
		{
			TestHost.StartLoggedIn();
			TestHost.Click("GUIMainMenu", "BtnRankingClicked");

			Assert.Equal(new[] { "Tiger", "Horse" }, Rows("GUIRanking/gridRanking"));
			// For type 1, v1 is shown as money: 1250000 becomes "$1,250,000".
			Assert.Equal("$1,250,000", TestHost.Label("GUIRanking/gridRanking/Rank000/lblScore"));

			TestHost.Click("GUIRanking", "BtnTab2Clicked");
			// For type 2, v1 is shown as wins, v3 as losses and v2 as draws.
			Assert.Equal("812win 205lose 40draw", TestHost.Label("GUIRanking/gridRanking/Rank000/lblScore"));
			Assert.Single(Rows("GUIRanking/gridRanking"));

			// A type with no list in the reply shows no rows.
			TestHost.Click("GUIRanking", "BtnTab3Clicked");
			Assert.Empty(Rows("GUIRanking/gridRanking"));

			TestHost.Click("GUIRanking", "BtnTab5Clicked");
			// For type 5, v1 is shown bare, with no separator or symbol.
			Assert.Equal("2480", TestHost.Label("GUIRanking/gridRanking/Rank000/lblScore"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void BothPagesOpenEmptyWhenTheApiCannotBeReachedOrAnswersNothing()
	{
		// The two runs give two failure modes. With null, TryGetValue yields null and LocalApi
		// answers 404, and GAME_API_BASE is also cleared. With "", the server answers 200 with an
		// empty body.
		foreach (string reply in new[] { null, "" })
		{
			using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/get_records.php", reply }, { "/dark_chess/get_ranking.php", reply } }))
			{
				if (reply == null)
				{
					// This overrides the address the constructor set. Dispose still restores the
					// value saved before the test.
					Environment.SetEnvironmentVariable("GAME_API_BASE", null);
				}
				TestHost.StartLoggedIn();
				TestHost.Click("GUIMainMenu", "BtnProfileClicked");
				Assert.True(TestHost.Find("GUIProfile").activeInHierarchy);
				Assert.Empty(Rows("GUIProfile/gridGameRecords"));
				Assert.Equal("0win 0lose 0draw", TestHost.Label("GUIProfile/lblTotalRecords"));

				TestHost.Click("GUIProfile", "BtnBackClicked");
				TestHost.Click("GUIMainMenu", "BtnRankingClicked");
				Assert.True(TestHost.Find("GUIRanking").activeInHierarchy);
				Assert.Empty(Rows("GUIRanking/gridRanking"));
				Assert.Empty(Engine.Errors);
			}
		}
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The ranking page. Each time it is shown it loads the leaderboards of all ranking types from the
/// web API; a tab per type (1 and 3 coins, 2 and 4 win/draw/lose records, 5 rank points) shows
/// that type's rows.
/// </summary>
public class GUIRanking : GUIBase
{
	public GUIMainMenu guiMainMenu;

	public GameObject rankingRowPrefab;
	public UIGrid gridRanking;

	// Tab i shows ranking type i + 1.
	private TabController[] tabs;
	private JSONNode rankingNode;
	private int tabId = 0;
	private List<GUIRankingRowController> rowList = new List<GUIRankingRowController>();

	/// <summary>
	/// The tabs are the page's TabControllers, in the order they sit in the page.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		tabs = GetComponentsInChildren<TabController>(true);
	}

	void OnEnable()
	{
		rankingNode = null;
		tabId = 0;
		SwitchTab(tabId);

		StartCoroutine(LoadRankings());
	}

	void Update()
	{
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			BtnBackClicked();
		}
	}

	/// <summary>
	/// Asks get_ranking.php for every leaderboard, keyed by ranking type. An error or an empty
	/// reply leaves every tab empty.
	/// </summary>
	private IEnumerator LoadRankings()
	{
		string url = APIUtil.APIServerUrl + "get_ranking.php";
		WWW www = new WWW(url);

		yield return www;

		if(www.error == null)
		{
			string text = www.text;
			if(text != null && !text.Equals(string.Empty))
			{
				rankingNode = JSON.Parse(text);
			}
		}

		BuildRankingRows();
	}

	/// <summary>
	/// Replaces the rows with those of the current tab's ranking type, in the server's order.
	/// </summary>
	private void BuildRankingRows()
	{
		for(int i = 0; i < rowList.Count; i++)
		{
			Destroy(rowList[i].gameObject);
		}
		rowList.Clear();

		if(rankingNode == null)
		{
			return;
		}

		int rankingType = tabId + 1;
		JSONNode list = rankingNode[rankingType.ToString()];
		for(int i = 0; i < list.Count; i++)
		{
			JSONNode item = list[i];

			GameObject rowObj = GameObject.Instantiate(rankingRowPrefab) as GameObject;
			rowObj.transform.parent = gridRanking.transform;
			rowObj.transform.localPosition = Vector3.zero;
			rowObj.transform.localScale = rankingRowPrefab.transform.localScale;
			// Zero-padded so the grid's name sort keeps the server's order.
			rowObj.name = string.Format("Rank{0:D3}", i);

			GUIRankingRowController row = rowObj.GetComponent<GUIRankingRowController>();
			row.SetContent(gameUtil, rankingType, item["rank"].AsInt, item["v1"].AsInt, item["v2"].AsInt, item["v3"].AsInt, (string)item["nick"]);
			rowList.Add(row);
		}

		gridRanking.repositionNow = true;
	}

	void SwitchTab(int index)
	{
		for(int i = 0; i < tabs.Length; i++)
		{
			tabs[i].SetActive(i == index);
		}

		BuildRankingRows();
	}

	void GoToTab(int index)
	{
		if(tabId != index)
		{
			tabId = index;
			SwitchTab(tabId);
		}
	}

	public void BtnTab1Clicked()
	{
		audioUtil.PlayButtonClickSound();

		GoToTab(0);
	}

	public void BtnTab2Clicked()
	{
		audioUtil.PlayButtonClickSound();

		GoToTab(1);
	}

	public void BtnTab3Clicked()
	{
		audioUtil.PlayButtonClickSound();

		GoToTab(2);
	}

	public void BtnTab4Clicked()
	{
		audioUtil.PlayButtonClickSound();

		GoToTab(3);
	}

	public void BtnTab5Clicked()
	{
		audioUtil.PlayButtonClickSound();

		GoToTab(4);
	}

	protected override IEnumerator BtnBackClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);

		guiGeneralPanelTop.HideCurrentPage();
		gameUtil.GoToPage(gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
	}
}

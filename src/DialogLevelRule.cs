/*
 * A three-tab rules dialog. Each tab button plays a click sound and, when the tab changes,
 * SwitchPanel shows that tab's panel and active sprite and hides the others. The second tab builds
 * its rank rows lazily, from the player's rank point thresholds. Each row is a prefab instance
 * whose RankPointsNeededRowController turns a rank index and point gap into a localized name, a
 * badge sprite and a points label. The grid is repositioned after all rows are added.
 */
using UnityEngine;
using System.Collections;

public class DialogLevelRule : DialogBase {
	/// <summary>
	/// Index of the visible tab, 0 to 2. The click handlers compare against it, so clicking the
	/// current tab again only plays the sound.
	/// </summary>
	private int tabId = 0;
	public GameObject[] panels;
	public UISprite[] imgTabs;
	public UIGrid rankPointsNeededGrid;
	public Transform rankPointsNeededParent;
	public GameObject rankPointsNeededRowPrefab;
	
	/// <summary>
	/// Set before the rows are built, so they are created at most once per dialog instance even if
	/// tab 2 is opened again.
	/// </summary>
	private bool hasInitedRankPointsNeededRows = false;
	private AudioUtil audioUtil;

	void Awake()
	{
		audioUtil = AudioUtil.GetInstance();
	}
	
	/// <summary>
	/// Shows tab 0, matching tabId's initial value.
	/// </summary>
	protected override void Start () {
		SwitchPanel(0);
	}

	public void BtnCloseClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnCloseClickedCoroutine());
	}
	private IEnumerator BtnCloseClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		HideDialog(true);
	}
	public void BtnTab1Clicked()
	{
		audioUtil.PlayButtonClickSound();
		if (tabId != 0)
		{
			tabId = 0;
			SwitchPanel(tabId);
		}
	}
	
	public void BtnTab2Clicked()
	{
		audioUtil.PlayButtonClickSound();
		if (tabId != 1)
		{
			tabId = 1;
			SwitchPanel(tabId);
			if (!hasInitedRankPointsNeededRows)
			{
				hasInitedRankPointsNeededRows = true;
				InitRankPointsNeededRows();
			}
		}
	}
	
	public void BtnTab3Clicked()
	{
		audioUtil.PlayButtonClickSound();
		if (tabId != 2)
		{
			tabId = 2;
			SwitchPanel(tabId);
		}
	}
	
	/// <summary>
	/// Expects panels and imgTabs to hold at least three entries each, since the second loop runs
	/// to index 2 whatever their length. panelIndex must be 0 to 2.
	/// </summary>
	private void SwitchPanel(int panelIndex)
	{
		string activeSpname = "tab_active";
		string inactiveSpname = "tab_inactive";
		int i;
		for (i = 0; i < panelIndex; i++)
		{
			imgTabs[i].spriteName = inactiveSpname;
			panels[i].SetActive(false);
		}
		imgTabs[panelIndex].spriteName = activeSpname;
		panels[panelIndex].SetActive(true);
		for (i = panelIndex + 1; i < 3; i++)
		{
			imgTabs[i].spriteName = inactiveSpname;
			panels[i].SetActive(false);
		}
	}
	
	private void InitRankPointsNeededRows()
	{
		GameUtil gameUtil = GameUtil.GetInstance();
		if (gameUtil.me != null)
		{
			int[] rankPointList = gameUtil.me.RankPointLevelList;
			
			if (rankPointList != null)
			{
				GameObject rankPointRowItem = null;
				RankPointsNeededRowController rankPointsRowController = null;
				int pointsNeeded = 0;
				
				// Row i shows the gap to the next threshold. For thresholds [0, 50, 150] the rows
				// get 50, 100 and -1; the -1 marks the top rank, which has no next step.
				for (int i = 0; i < rankPointList.Length; i++)
				{
					rankPointRowItem = Instantiate(rankPointsNeededRowPrefab) as GameObject;
					if (rankPointRowItem != null)
					{
						// Rows go under rankPointsNeededParent with unit scale and the prefab's
						// own local position; the grid's Reposition afterwards lays them out.
						rankPointRowItem.transform.parent = rankPointsNeededParent;
						rankPointRowItem.transform.localScale = new Vector3(1f, 1f, 1f);
						rankPointRowItem.transform.localPosition = rankPointsNeededRowPrefab.transform.localPosition;
						
						rankPointsRowController = rankPointRowItem.GetComponent<RankPointsNeededRowController>();
						if (rankPointsRowController != null)
						{
							if (i < rankPointList.Length - 1)
							{
								pointsNeeded = rankPointList[i+1] - rankPointList[i];
							}
							else
							{
								pointsNeeded = -1;
							}
							rankPointsRowController.Init(i, pointsNeeded);
						}
					}
				}
				rankPointsNeededGrid.Reposition();
			}
		}
	}
}

public class RankPointsNeededRowController : MonoBehaviour
{
	public UILabel lblRankName;
	public UISprite imgBadge;
	public UILabel lblPointsNeeded;
	
	public void Init(int rankIndex, int pointsNeeded)
	{
		string rankName = rankIndex.ToString();
		// Ranks 0 to 5 use their index as the name key. Above that the key becomes two numbers
		// joined by an underscore: index 7 gives 7/3+4 = 6 and 7%3+1 = 2, so the key is
		// rank_name_6_2.
		if (rankIndex > 5)
		{
			rankName = (rankIndex/3 + 4).ToString() + "_" + (rankIndex % 3 + 1).ToString();
		}
		lblRankName.text = Localization.Get("rank_name_" + rankName);
		
		imgBadge.spriteName = "rank_" + rankIndex;
		
		// Non-positive gaps, including the -1 for the last rank, show "--". Positive gaps are
		// divided by 5 with integer division, so a gap of 52 shows 10.
		if (pointsNeeded > 0)
		{
			lblPointsNeeded.text = (pointsNeeded/5).ToString() 
						+ Localization.Get("rank_point_s");	
		}
		else
		{
			lblPointsNeeded.text = "--";
		}
	}
}

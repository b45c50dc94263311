/*
 * A five-page rules tutorial paged through goRules by currentPage, with Next and Previous buttons
 * that wait 0.1 s before moving. ShowPage activates only the chosen page, hides Previous on the
 * first page and turns Next into OK on the last. It shows Close only if asked. Start fills four
 * ratio labels from the shared chessTypeRatios.
 */
using UnityEngine;
using System.Collections;

public class DialogTutorial : DialogBase {
	public GUIRoomController guiRoomController;
	public GameObject panRule1;
	public GameObject panRule2;
	public GameObject panRule3;
	public GameObject panRule4;
	public GameObject panRule5;
	public GameObject[] goRules;
	public UILabel lblRatio1;
	public UILabel lblRatio2;
	public UILabel lblRatio3;
	public UILabel lblRatio4;
	public UILabel lblNext;
	public GameObject goBtnPreviousPage;
	public GameObject goBtnClose;
	
	private int currentPage = 0;
	private bool showCloseButton = false;
	
	protected override void Start () {
		base.Start();
		int[] chessTypeRatios = GameUtil.GetInstance().chessTypeRatios;
		
		// The ratios are used only when the array has exactly (int)ChessType.King entries, and
		// each is read at its type's value minus one.
		if (chessTypeRatios != null && chessTypeRatios.Length == (int) ChessType.King)
		{
			string strTime = Localization.Get("times");
			lblRatio1.text = chessTypeRatios[(int)ChessType.General - 1] + strTime;
			lblRatio2.text = chessTypeRatios[(int)ChessType.Car - 1] + strTime;
			lblRatio3.text = chessTypeRatios[(int)ChessType.Elephant - 1] + strTime;
			lblRatio4.text = chessTypeRatios[(int)ChessType.Soldier - 1] + strTime;
		}
	}
	
	public void ShowPage(int pageToShow, bool _showCloseButton)
	{
		currentPage = pageToShow;
		showCloseButton = _showCloseButton;
		// The loop touches only goRules[0] to goRules[4], so goRules needs at least five entries.
		if (currentPage > -1 && currentPage < 6)
		{
			for (int i = 0; i < 5; i++)
			{
				if (i == currentPage)
				{
					goRules[i].SetActive(true);
				}
				else
				{
					goRules[i].SetActive(false);
				}
			}
		}
		
		if (currentPage < 1)
		{
			goBtnPreviousPage.SetActive(false);
		}
		else
		{
			goBtnPreviousPage.SetActive(true);
		}
		
		if (currentPage < 4)
		{
			lblNext.text = Localization.Get("next");
		}
		else
		{
			lblNext.text = Localization.Get("ok");
		}
		
		if (showCloseButton)
		{
			goBtnClose.SetActive(true);
		}
		else
		{
			goBtnClose.SetActive(false);
		}
	}
	
	public void BtnNextClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnNextClickedCoroutine());
	}
	private IEnumerator BtnNextClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		// On the last page, Next moves currentPage to 5, which has no page to show. The check
		// below then saves the done preference, puts the page back to 4 and hides the dialog. From
		// page 2, Next simply shows page 3.
		if (currentPage < 5)
		{
			currentPage++;
			if (currentPage < 5)
			{
				ShowPage(currentPage, showCloseButton);
			}
		}
		
		if (currentPage > 4)
		{
			PrefsUtil.SaveValue("dpt", true, false);
			currentPage = 4;
			HideDialog(false);
		}
	}
	
	public void BtnPreviousPageClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnPreviousPageClickedCoroutine());
	}
	private IEnumerator BtnPreviousPageClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		// Stops at page 0 and reuses the stored showCloseButton setting.
		if (currentPage > 0)
		{
			currentPage--;
			ShowPage(currentPage, showCloseButton);
		}
	}
	
	public void BtnCloseClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnCloseClickedCoroutine());
	}
	private IEnumerator BtnCloseClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		HideDialog(false);
	}
}

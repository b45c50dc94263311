/*
 * A sliding message banner. On display it hides banner ads and any open emotions dialog, then
 * tweens its local Y to 0, or to -40 when isIpadRatio is set, over 0.5 s. Hiding tweens it to
 * -160; once that finishes, it restores banner ads if shouldShowBanner is still true and
 * deactivates itself.
 */
using UnityEngine;
using DG.Tweening;

public class MessageBase : MonoBehaviour {
	public GameController gameController;
	public GameSFSController gameSFSController;
	public DialogChat dialogEmotions;
	
	/// <summary>
	/// Reset to true on each display. Subclasses can clear it to keep ads hidden after the message
	/// leaves.
	/// </summary>
	protected bool shouldShowBanner = true;
	
	protected void DisplayMessage()
	{
		shouldShowBanner = true;
		gameController.HideBannerAdsNow();
		if (dialogEmotions != null && dialogEmotions.gameObject.activeInHierarchy)
		{
			dialogEmotions.HideImmediately();
		}
		this.gameObject.SetActive(true);
		
		float moveByY = 0f;
		
		if (GameUtil.GetInstance().isIpadRatio)
		{
			moveByY = -40f;
		}
		
		transform.DOLocalMoveY(moveByY, 0.5f).SetEase(Ease.InOutExpo);
	}
	
	public void HideMessage()
	{
		// An inactive banner is left alone, so no tween runs and the ads are not touched.
		if (this.gameObject.activeInHierarchy)
		{
			transform.DOLocalMoveY(-160f, 0.5f).SetEase(Ease.InOutExpo).OnComplete(AfterMessageHidden);
		}
	}
	
	public void AfterMessageHidden()
	{
		if (shouldShowBanner)
		{
			gameController.DisplayBannerAdsNow();
		}
		this.gameObject.SetActive(false);
	}
}

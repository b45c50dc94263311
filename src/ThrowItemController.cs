/*
 * Handles the four throwable items between the two players. Throw either spends an owned item or,
 * if none is owned, tries to buy one with coins. Spending an item lowers the shared count in
 * GameUtil, plays the local animation and tells the server. Buying deducts coins locally, saves
 * and shows the new balance, and asks the server for the item one second later. isBuying blocks
 * further purchases until FinishBuyProcess is called. Called with isThrowByMe false,
 * PlayThrowAnmation animates a throw from the other player's side and logs it as an opponent
 * throw.
 */
using UnityEngine;
using System.Collections;

public class ThrowItemController : MonoBehaviour
{
	public GameController gameController;
	public GameSFSController gameSFSController;
	public GameObject eggPrefab;
	public GameObject bombPrefab;
	public GameObject shitPrefab;
	public GameObject tomatoPrefab;
	/// <summary>
	/// This array is indexed by (int)ThrowItemType. Start fills four prices: 150 for the first
	/// entry and 250 for each of the rest.
	/// </summary>
	private int[] itemPriceList;
	/// <summary>
	/// It is set as soon as a purchase is paid for locally and stays set until FinishBuyProcess
	/// clears it. While it is set, Throw ignores further purchase attempts.
	/// </summary>
	private bool isBuying;
	private AudioUtil audioUtil;
	private GameUtil gameUtil;

	void Start ()
	{
		this.audioUtil = AudioUtil.GetInstance ();
		this.gameUtil = GameUtil.GetInstance ();
		this.itemPriceList = new int[]{ 150, 250, 250, 250 };
	}

	public int GetPrice (int itemType)
	{
		// Any index outside the list, including a negative one, gets a price of 0 instead of an
		// exception.
		if (itemType > -1 && itemType < this.itemPriceList.Length) {
			return itemPriceList [itemType];
		}

		return 0;
	}

	public void FinishBuyProcess ()
	{
		this.isBuying = false;
	}

	private void Throw (ThrowItemType itemType, bool isTargetRightSide)
	{
		bool hasItem = false;

		PlayerInfoController playerController = gameController.playerInfoController;
		int index = (int)itemType;
		// An out-of-range type leaves hasItem false, so the call falls through to the purchase
		// branch.
		if (index > -1 && index < gameUtil.throwItemsCountList.Length) {
			hasItem = gameUtil.throwItemsCountList [index] > 0;
		}

		if (hasItem) {
			audioUtil.PlayButtonClickSound ();
			// The count is lowered before the animation and server message, and the player display
			// is refreshed at once.
			gameUtil.throwItemsCountList [index] --;
			playerController.RefreshThrowItemCounts ();
			this.PlayThrowAnmation (itemType, isTargetRightSide, true);

			this.gameSFSController.TellServerThrowItem (itemType, isTargetRightSide);
			gameUtil.TrackEvent("throw_item", "item", index);
		} else {
			// Without a current room group, or for an index past the price list, a click with no
			// item does nothing at all.
			if (!this.isBuying && gameUtil.currentRoomGroup != null && index < this.itemPriceList.Length) {
				// A purchase is allowed only if the coins left afterwards still meet the room's
				// requirement. For example, 1,000 coins minus a 250-coin bomb leaves 750, which
				// passes a 700 requirement but fails an 800 one and shows the dialog.
				if (gameUtil.me.coins - this.itemPriceList [index] >= (int)gameUtil.currentRoomGroup.coinsRequired) {
					isBuying = true;
					long coinsAfterBuying = gameUtil.me.coins - itemPriceList [index];
					// The coins are deducted and saved locally before the server is told, and the
					// item count is not raised here.
					gameUtil.me.coins = coinsAfterBuying;

					gameUtil.SaveCoins (coinsAfterBuying);
					playerController.RefreshCoinDisplay (coinsAfterBuying, true);

					StartCoroutine (TellServerBuyThrowItem (index));
					gameUtil.TrackEvent("throw_item_buy", "item", index);
				} else {
					string[] buttonTitles = {
						Localization.Get ("ok", true)
					};

					string message = Localization.Get ("buy_titem_no_coin", true);
					// The dialog has an empty callback, so it only informs the player.
					NativeDialogs.Instance.ShowMessageBox (Localization.Get ("coins_not_enough", true), message, buttonTitles, true, delegate (string button) {
					});
				}
			}
		}
	}

	private IEnumerator TellServerBuyThrowItem (int itemIndex)
	{
		// The server is asked to complete the purchase one second after the local deduction.
		yield return new WaitForSeconds (1.0f);
		this.gameSFSController.TellServerBuyThrowItem (itemIndex);
	}

	public void PlayThrowAnmation (ThrowItemType itemType, bool isTargetRightSide, bool isThrowByMe)
	{
		StartCoroutine (ThrowCoroutine (itemType, isTargetRightSide, isThrowByMe));
	}

	private IEnumerator ThrowCoroutine (ThrowItemType itemType, bool isTargetRightSide, bool isThrowByMe)
	{
		yield return new WaitForSeconds (0.1f);
		Transform upParent;

		// upParent is where the item starts: the local player's anchor for their own throws, and
		// the other player's anchor otherwise.
		if (isThrowByMe) {
			upParent = this.gameController.playerInfoController.Player1AnimParent.transform;
		} else {
			upParent = this.gameController.playerInfoController.Player2AnimParent.transform;
		}

		Transform downParent;
		
		// downParent is where the item lands: a right-side target uses Player2's anchor, and a
		// left-side target uses Player1's.
		if (isTargetRightSide) {
			downParent = this.gameController.playerInfoController.Player2AnimParent.transform;
		} else {
			downParent = this.gameController.playerInfoController.Player1AnimParent.transform;
		}

		GameObject gameObj = null;

		// Each item type has its own prefab. Any other value leaves gameObj null, so nothing is
		// spawned.
		switch (itemType) {
		case ThrowItemType.Egg:
			gameObj = Instantiate (this.eggPrefab);
			break;
		case ThrowItemType.Bomb:
			gameObj = Instantiate (this.bombPrefab);
			break;
		case ThrowItemType.Shit:
			gameObj = Instantiate (this.shitPrefab);
			break;
		case ThrowItemType.Tomato:
			gameObj = Instantiate (this.tomatoPrefab);
			break;
		}

		if (gameObj != null) {
			gameObj.transform.localScale = this.eggPrefab.transform.localScale;
			gameObj.transform.localPosition = Vector3.zero;
			ThrowItemEffectBase throwItemEffectBase = gameObj.GetComponent<ThrowItemEffectBase>();

			// Play reparents the instance under upParent and runs that item's PlayNow. That
			// coroutine ends in Hide, which destroys the instance.
			if (throwItemEffectBase != null) {
				throwItemEffectBase.Play (this, upParent, downParent, isThrowByMe);
			}
		}

		if (!isThrowByMe) {
			gameUtil.TrackEvent("throw_item_by_opp", "item", itemType.ToString());
		}
	}

	/// <summary>
	/// Each button handler passes a fixed item type and side to Throw.
	/// </summary>
	public void BtnThrowEggToRightPlayer ()
	{
		this.Throw (ThrowItemType.Egg, true);
	}

	public void BtnThrowEggToLeftPlayer ()
	{
		this.Throw (ThrowItemType.Egg, true);
	}

	public void BtnThrowBombToRightPlayer ()
	{
		this.Throw (ThrowItemType.Bomb, true);
	}

	public void BtnThrowBombToLeftPlayer ()
	{
		this.Throw (ThrowItemType.Bomb, true);
	}

	public void BtnThrowShitToRightPlayer ()
	{
		this.Throw (ThrowItemType.Shit, true);
	}

	public void BtnThrowShitToLeftPlayer ()
	{
		this.Throw (ThrowItemType.Shit, true);
	}

	public void BtnThrowTomatoToRightPlayer ()
	{
		this.Throw (ThrowItemType.Tomato, true);
	}

	public void BtnThrowTomatoToLeftPlayer ()
	{
		this.Throw (ThrowItemType.Tomato, true);
	}
}

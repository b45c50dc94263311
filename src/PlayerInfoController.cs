/*
 * Drives the two player panels of a two-player board game screen: names, photos, records, coins,
 * turn markers, network signals, chat bubbles, emotions, throw-item counts, draw-request effects
 * and the report, block and add-friend buttons. Init must run first, because it caches the
 * utilities and controllers that the other methods use. In online play slot 1 (the player1
 * widgets) shows the local player. UpdatePlayerInfoDisplay sets hasSwappedPlayerInfo when the
 * local player is players[1], and the colour, record and indicator methods read that flag to map
 * players to slots. Colour is fixed by the SetPlayersColours overload that takes a flipped chess,
 * which may swap the players' chess arrays and saves rejoin values; SetPlayersColoursForRejoin
 * reapplies colours without that step.
 */
using UnityEngine;
using System;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine.UI;

public class PlayerInfoController : MonoBehaviour 
{
	public UILabel lblPlayer1Name;
	public UILabel lblPlayer2Name;
	GameUtil gameUtil;
	AudioUtil audioUtil;
	FriendUtil friendUtil;
	GameController gameController;
	GameSFSController gameSFSController;

	public GameObject player1InfoBase;
	public GameObject player2InfoBase;
	public UILabel lblPlayer1RecordsBase;
	public UILabel lblPlayer1CoinsBase;
	public UILabel lblPlayer2RecordsBase;
	public UILabel lblPlayer2CoinsBase;
	public GameObject EatenChesses1;
	public GameObject EatenChesses2;

	public GameObject player1Info;
	public GameObject player2Info;
	public UILabel lblPlayer1Id;
	public UILabel lblPlayer1Records;
	public UILabel lblPlayer1Coins;
	public UILabel lblPlayer1WinRate;
	public UISprite imgPlayer1Gender;
	public UILabel lblPlayer2Id;
	public UILabel lblPlayer2Records;
	public UILabel lblPlayer2Coins;
	public UILabel lblPlayer2WinRate;
	public UISprite imgPlayer2Gender;
	public GameObject panP1Records;
	public GameObject panP2Records;
	public UISprite imgRankIcon1;
	public UISprite imgRankIcon2;
	bool player1InfoActive = false;
	bool player2InfoActive = false;

	public UITexture imgPlayer1;
	public UITexture imgPlayer2;
	public Texture2D photoRed;
	public Texture2D photoBlack;
	public Texture2D photoGrey;
	public UISprite imgPlayer1BG;
	public UISprite imgPlayer2BG;
	public UISprite imgPlayer1FG;
	public UISprite imgPlayer2FG;
	public GameObject imgAction;
	public Transform imgActionPosPlayer1;
	public Transform imgActionPosPlayer2;
	float targetXImgAction;
	public GameObject imgYourTurn1;
	public GameObject imgYourTurn2;

	public UISprite imgP1Achievement;
	public UISprite imgP2Achievement;

	public UISprite emoPlayer1;
	public UISprite emoPlayer2;
	public UISprite chatMsg1;
	public UISprite chatMsg2;
	public UILabel lblChatMsg1;
	public UILabel lblChatMsg2;

	public UISprite imgSignal1;
	public UISprite imgSignal2;
	public UILabel lblDisconnect;
	public UISprite imgChat1;
	public UISprite imgChat2;

	public GameObject Player1AnimParent;
	public GameObject Player2AnimParent;

	public ThrowItemController throwItemController;

	public UILabel lblPlayer1EggCount;
	public UILabel lblPlayer1BombCount;
	public UILabel lblPlayer1ShitCount;
	public UILabel lblPlayer1TomatoCount;
	public GameObject panBottomButtons;
	public UILabel lblBottomEggCount;
	public UILabel lblBottomeBombCount;
	public UILabel lblBottomShitCount;
	public UILabel lblBottomTomatoCount;
	public GameObject btnAudioLeft;
	public GameObject btnAudioRight;

	public GameObject itemDrawMePrefab;
	public GameObject itemDrawOpponentPrefab;

	public DialogReport dialogReport;
	public UILabel lblReportOpponent;
	public BoxCollider2D btnReportCollider;

	public GameObject goBlockEffect;
	public UILabel lblBlockMessage;
	
	public GameObject btnAddFriend;
	bool isAddingFriend = false;

	/// <summary>
	/// True when slot 1 shows players[1] and slot 2 shows players[0]. Only UpdatePlayerInfoDisplay
	/// sets it, outside replay, so that method must run before the colour, record and indicator
	/// methods that read it.
	/// </summary>
	bool hasSwappedPlayerInfo;

	/// <summary>
	/// Must be called before any other method here, because most of them dereference the cached
	/// gameUtil, audioUtil, friendUtil, gameController or gameSFSController. Offline games hide the
	/// signal, rank and bottom-button widgets for good; Init never re-enables them.
	/// </summary>
	public void Init(GameUtil _gameUtil, GameController _gameController, GameSFSController _gameSFSController)
	{
        gameUtil = _gameUtil;
        audioUtil = AudioUtil.GetInstance();
        friendUtil = FriendUtil.GetInstance();
        gameController = _gameController;
		this.gameSFSController = _gameSFSController;

		if(!gameUtil.isOnline)
		{
			imgSignal1.gameObject.SetActive(false);
			imgSignal2.gameObject.SetActive(false);
			imgRankIcon1.gameObject.SetActive(false);
			imgRankIcon2.gameObject.SetActive(false);
			panBottomButtons.SetActive(false);
		}

		EatenChesses1.SetActive(false);
		EatenChesses2.SetActive(false);

		// The dropdowns stay active but are collapsed to zero height. Player1InfoClicked and
		// Player2InfoClicked open them by tweening the y scale back to 1, so they must start
		// active with y scale 0 and the matching flags false.
		player1Info.SetActive(true);
		player2Info.SetActive(true);
		player1Info.transform.localScale = new Vector3(1f, 0f, 1f);
		player2Info.transform.localScale = new Vector3(1f, 0f, 1f);
		player1InfoActive = false;
		player2InfoActive = false;
        
		lblReportOpponent.text = Localization.Get("report");
		imgPlayer1BG.color = Color.white;
		imgPlayer2BG.color = Color.white;
    }

	public void RefreshPlayerInfoBase(bool shouldShow)
	{
		player1InfoBase.SetActive(shouldShow);
		player2InfoBase.SetActive(shouldShow);
	}

	public void RefreshPlayerInfo(bool shouldShow)
	{
		player1Info.SetActive(shouldShow);
		player2Info.SetActive(shouldShow);
	}

	public void MoveImgAction(bool isLeft)
	{
		imgAction.transform.position = isLeft ? imgActionPosPlayer1.position : imgActionPosPlayer2.position;
	}
	/// <summary>
	/// Online names start as the "loading" text until UpdatePlayerInfoDisplay fills in the real
	/// nicknames; offline labels are left untouched.
	/// </summary>
	public void InitPlayerInfoDisplay(bool isOnline)
	{
		if(isOnline)
		{
			lblPlayer1Name.text = Localization.Get("loading");
			lblPlayer2Name.text = Localization.Get("loading");
		}
	}

	/// <summary>
	/// Same slot and colour mapping as SetPlayersColoursNow, but without its online king check.
	/// Slot 1 turns red when the player it shows is red. For example, with hasSwappedPlayerInfo
	/// true and players[1].isRed true, slot 1 gets the red background and players[1]'s photo, with
	/// photoRed as the fallback.
	/// </summary>
	public void SetPlayersColours(Player[] players, bool isOnline)
	{
        
        if (!hasSwappedPlayerInfo && players[0].isRed || hasSwappedPlayerInfo && players[1].isRed)
        {
            imgPlayer1BG.color = Color.red;
            imgPlayer2BG.color = Color.black;
			if(isOnline)
            {
                if(!hasSwappedPlayerInfo)
                {
                    LoadPlayerPhoto(imgPlayer1, players[0].PhotoId, photoRed);
                    LoadPlayerPhoto(imgPlayer2, players[1].PhotoId, photoBlack);
                }
                else
                {
                    LoadPlayerPhoto(imgPlayer1, players[1].PhotoId, photoRed);
                    LoadPlayerPhoto(imgPlayer2, players[0].PhotoId, photoBlack);
                }
            }
            else
            {
                imgPlayer1.mainTexture = photoRed;
                imgPlayer2.mainTexture = photoBlack;
			}
        }
        else
        {
            imgPlayer1BG.color = Color.black;
            imgPlayer2BG.color = Color.red;
            if(isOnline)
            {
                if(!hasSwappedPlayerInfo)
                {
                    LoadPlayerPhoto(imgPlayer1, players[0].PhotoId, photoBlack);
                    LoadPlayerPhoto(imgPlayer2, players[1].PhotoId, photoRed);
                }
                else
                {
                    LoadPlayerPhoto(imgPlayer1, players[1].PhotoId, photoBlack);
                    LoadPlayerPhoto(imgPlayer2, players[0].PhotoId, photoRed);
                }
            }
            else
            {
                imgPlayer1.mainTexture = photoBlack;
                imgPlayer2.mainTexture = photoRed;
            }
        }
	}

	/// <summary>
	/// The player who flipped the first chess takes that chess's colour: colour 0 means red. For
	/// example, online with currentPlayerIndex 1 and colour 0, players[1] becomes red and
	/// players[0] black. Offline, players[0] is always treated as the flipper.
	/// </summary>
	public void SetPlayersColours(Player[] players, bool isOnline, int currentPlayerIndex, Chess chessToFlip, int colour)
	{
		if (!isOnline || currentPlayerIndex == 0)
		{
			players[0].isRed = colour == 0;
			players[1].isRed = !players[0].isRed;
		}
		else
		{
			players[1].isRed = colour == 0;
			players[0].isRed = !players[1].isRed;
		}
        //save my colour
        if (isOnline && gameUtil.me != null)
        {
            int myColourCode = -1;
            if (gameUtil.me.isRed)
                myColourCode = 1;
            else
                myColourCode = 0;

            RejoinDataUtil.SaveValue("icr", myColourCode, true);
        }
        if (!isOnline)
		{
			// If the flipped chess belongs to the other player, the two chess sets swap owners, so
			// the flipper ends up owning the colour it revealed. Online, "hex" records whether
			// that swap happened (1 or 0).
			if (chessToFlip.Owner != players[0])
			{
				ExchangeChesses(players);
			}
		}
		else
		{
			if (chessToFlip.Owner != players[currentPlayerIndex])
			{
				ExchangeChesses(players);
                //save is exchanged
                RejoinDataUtil.SaveValue("hex", 1, false);
			}
            else
            {
                RejoinDataUtil.SaveValue("hex", 0, false);
            }
		}

		// Runs after any exchange, so the panels are painted from the final isRed values.
		SetPlayersColoursNow (players, isOnline);

		if (isOnline) {
			ReportUtil.GetInstance().CalcualteGameScoreAndRatio(gameUtil, gameController.Grids, gameController.Players);
		}
	}

	/// <summary>
	/// Repaints the panels from isRed values that are already set. It skips the colour choice, the
	/// chess exchange and the saved rejoin values, and always treats the game as online.
	/// </summary>
	public void SetPlayersColoursForRejoin(Player[] players)
	{
		SetPlayersColoursNow (players, true);
	}

	/// <summary>
	/// Maps the red and black backgrounds and photo fallbacks to slots from hasSwappedPlayerInfo
	/// and isRed. Online, it then runs the controller's king check, so the check sees the final
	/// colours.
	/// </summary>
	void SetPlayersColoursNow(Player[] players, bool isOnline)
	{
        //apply to player info
        if (!hasSwappedPlayerInfo && players [0].isRed || hasSwappedPlayerInfo && players [1].isRed) {
            imgPlayer1BG.color = Color.red;
            imgPlayer2BG.color = Color.black;

            if (isOnline) {
                if (!hasSwappedPlayerInfo) {
                    LoadPlayerPhoto (imgPlayer1, players [0].PhotoId, photoRed);
                    LoadPlayerPhoto (imgPlayer2, players [1].PhotoId, photoBlack);
                } else {
                    LoadPlayerPhoto (imgPlayer1, players [1].PhotoId, photoRed);
                    LoadPlayerPhoto (imgPlayer2, players [0].PhotoId, photoBlack);
                }
            } else {
                imgPlayer1.mainTexture = photoRed;
                imgPlayer2.mainTexture = photoBlack;
            }
        } else {
            imgPlayer1BG.color = Color.black;
            imgPlayer2BG.color = Color.red;
            if (isOnline) {
                if (!hasSwappedPlayerInfo) {
                    LoadPlayerPhoto (imgPlayer1, players [0].PhotoId, photoBlack);
                    LoadPlayerPhoto (imgPlayer2, players [1].PhotoId, photoRed);
                } else {
                    LoadPlayerPhoto (imgPlayer1, players [1].PhotoId, photoBlack);
                    LoadPlayerPhoto (imgPlayer2, players [0].PhotoId, photoRed);
                }
            } else {
                imgPlayer1.mainTexture = photoBlack;
                imgPlayer2.mainTexture = photoRed;
            }
        }
            
		if (isOnline)
        {
			gameSFSController.CheckIsMyKingSurroundBy2Soldiers ();
        }

	}

	/// <summary>
	/// Swaps the chess arrays element by element and rewrites each Owner to the array's new holder.
	/// It walks players[0].chesses.Length, so both players need arrays of at least that length.
	/// </summary>
	private void ExchangeChesses(Player[] players)
	{
		for (int i = 0; i < players[0].chesses.Length; i++)
		{
			Chess chess = players[0].chesses[i];

			players[0].chesses[i] = players[1].chesses[i];
			players[0].chesses[i].Owner = players[0];

			players[1].chesses[i] = chess;
			players[1].chesses[i].Owner = players[1];
		}
	}

	void LoadPlayerPhoto(UITexture imgPhoto, string photoId, Texture2D defaultPhoto)
	{
		// Skips loading when the id is empty or the texture already carries that name, which
		// avoids reloading the same photo on every repaint. The id "avatar_red" selects the
		// caller's colour default. Any other id loads from the local file when APIUtil reports
		// one, otherwise from the internet, in a coroutine on this component.
		if(photoId != string.Empty && imgPhoto.mainTexture.name != photoId)
		{
			if (photoId == "avatar_red") {
				imgPhoto.mainTexture = defaultPhoto;
			} else {
				APIUtil apiUtil = APIUtil.GetInstance();

				if (apiUtil.IsPhotoExist (photoId)) {
					StartCoroutine (apiUtil.LoadPhotoFromFile (imgPhoto, photoId));
				} else {
                    StartCoroutine (apiUtil.LoadPhotoFromInternet (imgPhoto, photoId));
				}
			}
		}
	}

	/// <summary>
	/// When a server object is given, it first refreshes both players' records, coins and rank
	/// points from it. With null, it only redraws from the values the players already hold.
	/// </summary>
	public void SetPlayersRecords(Player[] players, ISFSObject sfsObj)
	{
		if (sfsObj != null)
		{
			players[0].SetGameRecords(sfsObj, true);
			players[1].SetGameRecords(sfsObj, true);
			players[0].SetCoinByID(sfsObj);
			players[1].SetCoinByID(sfsObj);
			players[0].SetRankPointByID(sfsObj);
			players[1].SetRankPointByID(sfsObj);
		}
		
		// Slot mapping follows hasSwappedPlayerInfo, so the local player's records land in the
		// slot 1 labels.
		if (!hasSwappedPlayerInfo)
		{
			players[0].SetGameRecordDisplay(lblPlayer1Id, imgPlayer1Gender, lblPlayer1Coins, lblPlayer1Records,lblPlayer1WinRate,imgRankIcon1, false, false);
			players[1].SetGameRecordDisplay(lblPlayer2Id, imgPlayer2Gender, lblPlayer2Coins, lblPlayer2Records,lblPlayer2WinRate,imgRankIcon2, false, false);
		}
			
		else
		{
			players[1].SetGameRecordDisplay(lblPlayer1Id, imgPlayer1Gender, lblPlayer1Coins, lblPlayer1Records, lblPlayer1WinRate, imgRankIcon1, false, false);
			players[0].SetGameRecordDisplay(lblPlayer2Id, imgPlayer2Gender, lblPlayer2Coins, lblPlayer2Records, lblPlayer2WinRate, imgRankIcon2, false, false);
		}

		// Copies the dropdown texts into the compact base labels, so both views show the same
		// records and coins.
		lblPlayer1RecordsBase.text = lblPlayer1Records.text;
		lblPlayer2RecordsBase.text = lblPlayer2Records.text;
		lblPlayer1CoinsBase.text = lblPlayer1Coins.text;
		lblPlayer2CoinsBase.text = lblPlayer2Coins.text;
	}

	/// <summary>
	/// isMe selects slot 1, which relies on slot 1 holding the local player as
	/// UpdatePlayerInfoDisplay arranges online.
	/// </summary>
	public void RefreshCoinDisplay(long coins, bool isMe)
	{
		if (isMe)
		{
			lblPlayer1Coins.text = gameUtil.GetCoinsStr(coins,false);
			lblPlayer1CoinsBase.text = lblPlayer1Coins.text;
		}
		else
		{
			lblPlayer2Coins.text = gameUtil.GetCoinsStr(coins,false);
			lblPlayer2CoinsBase.text = lblPlayer2Coins.text;
		}
	}

	public void UpdatePlayerInfoDisplay(Player[] players)
	{
		// Falls back to the GameUtil singleton because this method can run before Init has cached
		// gameUtil.
		if(gameUtil == null)
		{
			gameUtil = GameUtil.GetInstance();
		}

		// Replay keeps the stored order (players[0] in slot 1) and shows colour fallbacks at once,
		// because colours are already known. It returns without touching hasSwappedPlayerInfo.
		if(gameUtil.isReplay)
		{
			lblPlayer1Name.text = players[0].NickName;
			lblPlayer2Name.text = players[1].NickName;
			if(players[0].isRed)
			{
				LoadPlayerPhoto(imgPlayer1, players[0].PhotoId, photoRed);
			}
			else
			{
				LoadPlayerPhoto(imgPlayer1, players[0].PhotoId, photoBlack);
			}

			if(players[1].isRed)
			{
				LoadPlayerPhoto(imgPlayer2, players[1].PhotoId, photoRed);
			}
			else
			{
				LoadPlayerPhoto(imgPlayer2, players[1].PhotoId, photoBlack);
			}

			return;
		}

		// Outside replay the local player goes to slot 1, and photos use the grey fallback until
		// colours are decided. For example, if myId equals players[1].ID, the flag becomes true
		// and players[1]'s nickname goes to lblPlayer1Name.
		if (gameUtil.myId == players[0].ID)
		{
            
			hasSwappedPlayerInfo = false;
			lblPlayer1Name.text = players[0].NickName;
			lblPlayer2Name.text = players[1].NickName;
			LoadPlayerPhoto(imgPlayer1, players[0].PhotoId, photoGrey);
			LoadPlayerPhoto(imgPlayer2, players[1].PhotoId, photoGrey);
		}
		else
		{
			hasSwappedPlayerInfo = true;
			lblPlayer1Name.text = players[1].NickName;
			lblPlayer2Name.text = players[0].NickName;
			LoadPlayerPhoto(imgPlayer1, players[1].PhotoId, photoGrey);
			LoadPlayerPhoto(imgPlayer2, players[0].PhotoId, photoGrey);
		}
		
	}

	/// <summary>
	/// Before a colour is chosen, only the your-turn markers change. After that,
	/// UpdatePlayerIndicator also dims photos, sets the backgrounds and moves the action marker.
	/// </summary>
	public void RefreshPlayerIndicator(bool isOnline, bool hasChosenColor, int currentPlayerIndex)
	{
		// True when slot 1 holds the player to move; the callees get its negation, true exactly
		// when slot 1 should be dimmed.
		bool isPlayer1ToMove = (!hasSwappedPlayerInfo && currentPlayerIndex == 0) || (hasSwappedPlayerInfo && currentPlayerIndex == 1);
		if (hasChosenColor)
		{
			UpdatePlayerIndicator(isOnline, !isPlayer1ToMove);
		}
		else
		{
			RefreshPlayerTurnDisplay(isOnline, !isPlayer1ToMove);
		}
	}

	/// <summary>
	/// Greys the photo and frame of the side not to move and whitens the other. In both branches
	/// the backgrounds follow the local player's colour, slot 1 red when gameUtil.me.isRed, so
	/// gameUtil.me must be set before this runs.
	/// </summary>
	void UpdatePlayerIndicator(bool isOnline, bool isToDimPlayer1)
	{
		if (isToDimPlayer1)
		{
			imgPlayer1.color = Color.gray;
			imgPlayer1FG.color = Color.gray;
			imgPlayer2.color = Color.white;
			imgPlayer2FG.color = Color.white;

			if (!gameUtil.me.isRed)
			{
				imgPlayer1BG.color = Color.black;
				imgPlayer2BG.color = Color.red;
			}
			else
			{
				imgPlayer1BG.color = Color.red;
				imgPlayer2BG.color = Color.black;
			}

		}
		else
		{
			imgPlayer1.color = Color.white;
			imgPlayer1FG.color = Color.white;
			if (gameUtil.me.isRed)
			{
				imgPlayer1BG.color = Color.red;
				imgPlayer2BG.color = Color.black;
			}
			else
			{
				imgPlayer1BG.color = Color.black;
				imgPlayer2BG.color = Color.red;
			}
			imgPlayer2.color = Color.gray;
			imgPlayer2FG.color = Color.gray;
		}

		TranslateImgAction (isOnline, isToDimPlayer1);
	}
		
	/// <summary>
	/// The marker targets slot 2's position when slot 1 is dimmed, otherwise slot 1's.
	/// </summary>
	void TranslateImgAction(bool isOnline, bool isToDimPlayer1)
	{
		Vector3 targetPos = imgActionPosPlayer1.position;

		if (isToDimPlayer1)
		{
			targetPos = imgActionPosPlayer2.position;
		}

		RefreshPlayerTurnDisplay(isOnline, isToDimPlayer1);

		// Online, the marker appears only on the local player's turn and is hidden on the
		// opponent's. Offline, it moves between the two positions.
		if (isOnline)
		{
			if (isToDimPlayer1)
			{
				imgAction.gameObject.SetActive(false);
			}
			else
			{
				imgAction.gameObject.SetActive(true);
				imgAction.transform.position = targetPos;
				// The looping TweenScale is turned off before the pop, so it does not fight the
				// scale tween. The marker jumps to scale 2, waits 0.1 s, shrinks to 1 over 0.3 s,
				// and then imgActionNormalAnimation restarts the loop from its first frame.
				imgAction.GetComponent<TweenScale>().enabled = false;
				imgAction.transform.localScale = new Vector3(2f, 2f, 2f);
				imgAction.transform.DOScale(new Vector3(1f, 1f, 1f), .3f).SetDelay(.1f).SetEase(Ease.OutQuad).OnComplete(imgActionNormalAnimation);
			}
		}
		else
		{
			imgAction.transform.position = targetPos;
			imgAction.GetComponent<TweenScale>().enabled = false;
			imgAction.transform.localScale = new Vector3(2f, 2f, 2f);
			imgAction.transform.DOScale(new Vector3(1f, 1f, 1f), .3f).SetDelay(.1f).SetEase(Ease.OutQuad).OnComplete(imgActionNormalAnimation);
		}
	}

	void imgActionNormalAnimation()
	{
		TweenScale ts = imgAction.GetComponent<TweenScale>();
		ts.ResetToBeginning();
		ts.enabled = true;
	}

	/// <summary>
	/// The activeInHierarchy checks make each SetActive call happen only when the state actually
	/// changes.
	/// </summary>
	void RefreshPlayerTurnDisplay(bool isOnline, bool isToDimPlayer1)
	{
		if (isToDimPlayer1)
		{
			if (imgYourTurn1.activeInHierarchy)
			{
				imgYourTurn1.SetActive(false);
			}

			if (!imgYourTurn2.activeInHierarchy)
			{
				imgYourTurn2.SetActive(true);
			}

			// When the turn passes to slot 2 and the opponent's signal is black (set by
			// RefreshOpponentNetworkStatus), the controller shows the "disconnect_lose" message.
			if(imgSignal2.spriteName == "signal_black")
			{
				gameSFSController.ShowSystemMessage("disconnect_lose", false);
			}
		}
		else
		{
			if (!imgYourTurn1.activeInHierarchy)
			{
				imgYourTurn1.SetActive(true);
			}
			if (imgYourTurn2.activeInHierarchy)
			{
				imgYourTurn2.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Reads the player index from "pi" and the achievement ids from "am". Only the first id is
	/// shown, in slot 1 when the index matches gameUtil.MyIndex(), otherwise in slot 2. A null
	/// object or a null or empty list changes nothing.
	/// </summary>
	public void HandleAchievementReceived(ISFSObject sfsObj)
	{
		if (sfsObj != null)
		{
			int index = sfsObj.GetInt("pi");
			int[] achievementList = sfsObj.GetIntArray("am");
			if(achievementList != null && achievementList.Length > 0)
			{
				AchievementUtil achievementUtil = AchievementUtil.GetInstance();

				if(index == gameUtil.MyIndex())
				{
					imgP1Achievement.spriteName = achievementUtil.GetSpriteNameByID(achievementList[0]);
					imgP1Achievement.gameObject.SetActive(true);
				}
				else
				{
					imgP2Achievement.spriteName = achievementUtil.GetSpriteNameByID(achievementList[0]);
					imgP2Achievement.gameObject.SetActive(true);
				}
			}
		}
	}


	/// <summary>
	/// Online only: toggles between the info base panels and the eaten-chess panels, so exactly one
	/// pair is visible after each click.
	/// </summary>
	public void OnSwitchInfoBaseClicked()
	{
		if (!gameUtil.isOnline)
		{
			return;
		}

		audioUtil.PlayButtonClickSound();

		if(!player1InfoBase.activeInHierarchy)
		{
			player1InfoBase.SetActive(true);
			player2InfoBase.SetActive(true);
			EatenChesses1.SetActive(false);
			EatenChesses2.SetActive(false);
		}
		else
		{
			player1InfoBase.SetActive(false);
			player2InfoBase.SetActive(false);
			EatenChesses1.SetActive(true);
			EatenChesses2.SetActive(true);
		}
	}

	/// <summary>
	/// Toggles the dropdown by tweening its y scale between 0 and 1 over 0.15 s. Killing the tween
	/// with this id first lets a quick second click take over from the current scale instead of
	/// running two tweens at once.
	/// </summary>
	public void Player1InfoClicked()
	{
		if (!gameUtil.isOnline)
		{
			return;
		}
		
		audioUtil.PlayButtonClickSound();

		if (!player1InfoActive)
		{
			player1InfoActive = true;
			DOTween.Kill ("Player1InfoClicked", false);
			player1Info.transform.DOScale(new Vector3(1f, 1f, 1f), .15f).SetEase(Ease.OutQuad).SetId("Player1InfoClicked");
		}
		else
		{
			player1InfoActive = false;
			DOTween.Kill ("Player1InfoClicked", false);
			player1Info.transform.DOScale(new Vector3(1f, 0f, 1f), .15f).SetEase(Ease.InQuad).SetId("Player1InfoClicked");
		}
	}
	
	public void Player2InfoClicked()
	{
		if (!gameUtil.isOnline)
		{
			return;
		}

		audioUtil.PlayButtonClickSound();

		if (!player2InfoActive)
		{
			player2InfoActive = true;
			DOTween.Kill ("Player2InfoClicked", false);
			player2Info.transform.DOScale(new Vector3(1f, 1f, 1f), .15f).SetEase(Ease.OutQuad).SetId("Player2InfoClicked");
		}
		else
		{
			player2InfoActive = false;
			DOTween.Kill ("Player2InfoClicked", false);
			player2Info.transform.DOScale(new Vector3(1f, 0f, 1f), .15f).SetEase(Ease.InQuad).SetId("Player2InfoClicked");

			// Closing the opponent's dropdown also closes the report dialog opened from it.
			if(dialogReport.gameObject.activeInHierarchy)
			{
				dialogReport.gameObject.SetActive(false);
			}
		}
	}

	public void HidePlayer2Info()
	{
		if (player2InfoActive)
		{
			Player2InfoClicked();
		}
	}
    
	/// <summary>
	/// Goes through the click handlers, so closing keeps the flags and tweens in step; both return
	/// at once offline.
	/// </summary>
	public void HidePlayerInfoDropDown()
	{
		if (player1InfoActive)
		{
			Player1InfoClicked();
		}

		if (player2InfoActive)
		{
			Player2InfoClicked();
		}
	}

	public void BtnReportClicked()
	{
		audioUtil.PlayButtonClickSound();

		// "rcl" holds the report chances left, defaulting to REPORT_COUNT_PER_WINDOW. With none
		// left, the alert puts the remaining days in place of "%": if REPORT_WINDOW_DAYS were 7
		// and 2.6 days had passed since the last report, it shows 7 - 2 = 5.
		int challengeNum = PrefsUtil.GetInt("rcl", GameSFSController.REPORT_COUNT_PER_WINDOW, false);
		if(challengeNum > 0)
		{
			if (!dialogReport.gameObject.activeInHierarchy)
			{
				dialogReport.gameObject.SetActive(true);
			}
		}
		else
		{
			string message = Localization.Get("report_no_chance");
			double differenceDaysFromLastReport = gameSFSController.GetDaysDifferenceFromLastReportDate();

			message = message.Replace("%", (GameSFSController.REPORT_WINDOW_DAYS - Mathf.FloorToInt((float)differenceDaysFromLastReport)).ToString());
			string[] buttons = {Localization.Get("ok")};
			gameSFSController.dialogMessage2.ShowDialog(Localization.Get("alert_title"), message, buttons, (string button) =>
				{
					gameSFSController.dialogMessage2.HideDialog();
				}
			);
		}
	}
    
	/// <summary>
	/// Toggles the controller's HasChatOn and the matching label and effect. Only blocking is
	/// tracked as an event.
	/// </summary>
	public void BtnBlockClicked()
	{
		audioUtil.PlayButtonClickSound();

		if(gameSFSController.HasChatOn)
		{
			gameSFSController.HasChatOn = false;
			SetChatBlockStatus(false);
			gameUtil.TrackEvent("block_chat");
		}
		else
		{
			gameSFSController.HasChatOn = true;
			SetChatBlockStatus(true);
		}
	}
	/// <summary>
	/// The label names the next action: with chat on it offers "block_chat", and with chat off it
	/// shows the block effect and offers "block_chat_cancel".
	/// </summary>
	public void SetChatBlockStatus(bool hasChatOn)
	{
		if(hasChatOn)
		{
			goBlockEffect.SetActive(false);
			lblBlockMessage.text = Localization.Get("block_chat");
		}
		else
		{
			goBlockEffect.SetActive(true);
			lblBlockMessage.text = Localization.Get("block_chat_cancel");
		}
	}

	/// <summary>
	/// An empty name does nothing. Offline, the side comes from whose turn it is (index 0 means
	/// slot 1) rather than the caller's flag, and an open menu is closed first. The bubble pops
	/// from zero to full size over 0.3 s.
	/// </summary>
	public void ShowEmotion(int currentPlayerIndex, bool isMenuDisplayed, string emotionName, bool isLeftSide)
	{
		if(emotionName != string.Empty)
		{
			if(!gameUtil.isOnline)
			{
				isLeftSide = (currentPlayerIndex == 0);
			}

			if (isMenuDisplayed)
			{
				gameController.DoMenuClickedAction();
			}

			if(isLeftSide)
			{
				emoPlayer1.gameObject.SetActive(true);
				emoPlayer1.spriteName = emotionName;
				emoPlayer1.transform.localScale = Vector3.zero;
				emoPlayer1.transform.DOScale(new Vector3(1f, 1f, 1f), .3f).SetEase(Ease.OutQuad);
			}
			else
			{
				emoPlayer2.gameObject.SetActive(true);
				emoPlayer2.spriteName = emotionName;
				emoPlayer2.transform.localScale = Vector3.zero;
				emoPlayer2.transform.DOScale(new Vector3(1f, 1f, 1f), .3f).SetEase(Ease.OutQuad);
			}

			StartCoroutine(HideEmotion(isLeftSide));
		}
	}
	
	/// <summary>
	/// Count the emotions still pending per side. Each HideEmotion coroutine hides the bubble only
	/// if it is the last one pending, so a newer emotion keeps its full 4 s.
	/// </summary>
	int emoToHideCountLeft = 0;
	int emoToHideCountRight = 0;
	IEnumerator HideEmotion(bool isLeftSide)
	{
		if(isLeftSide)
		{
			emoToHideCountLeft++;
		}
		else
		{
			emoToHideCountRight++;
		}

		yield return new WaitForSeconds(4f);

		if(isLeftSide)
		{
			// For example, with two emotions 1 s apart the count reaches 2. The first wake-up sees
			// 2, leaves the bubble shown and drops the count to 1; the second sees 1 and hides it.
			if (emoToHideCountLeft <= 1 && gameController != null && gameController.gameObject.activeInHierarchy)
			{
				emoPlayer1.gameObject.SetActive(false);
			}

			emoToHideCountLeft--;
		}
		else
		{
			if (emoToHideCountRight <= 1 && gameController != null && gameController.gameObject.activeInHierarchy)
			{
				emoPlayer2.gameObject.SetActive(false);
			}

			emoToHideCountRight--;
		}
	}

	/// <summary>
	/// Predefined sentences are looked up as localization keys, and free text is shown as is.
	/// Killing the "Sentence1" or "Sentence2" id cancels the delayed shrink queued by an earlier
	/// HideSentence, so a new message is not collapsed midway.
	/// </summary>
	public void ShowSentence(int currentPlayerIndex, bool isMenuDisplayed, string sentenceId, bool isLeftSide, bool isDefinedMessage)
	{
		if(sentenceId != string.Empty)
		{
			if(!gameUtil.isOnline)
			{
				isLeftSide = (currentPlayerIndex == 0);
			}

			if (isMenuDisplayed)
			{
				gameController.DoMenuClickedAction();
			}

			if(isLeftSide)
			{
				DOTween.Kill ("Sentence1", false);
				chatMsg1.gameObject.SetActive(true);
				if(isDefinedMessage)
				{
					lblChatMsg1.text = Localization.Get(sentenceId);
				}
				else
				{
					lblChatMsg1.text = sentenceId;
				}
				chatMsg1.transform.localScale = new Vector3(0f, 1f, 1f);
				chatMsg1.transform.DOScale(new Vector3(1f, 1f, 1f), .3f).SetEase(Ease.OutQuad);
			}
			else
			{
				DOTween.Kill ("Sentence2", false);
				chatMsg2.gameObject.SetActive(true);
				if(isDefinedMessage)
				{
					lblChatMsg2.text = Localization.Get(sentenceId);
				}
				else
				{
					lblChatMsg2.text = sentenceId;
				}
				chatMsg2.transform.localScale = new Vector3(0f, 1f, 1f);
				chatMsg2.transform.DOScale(new Vector3(1f, 1f, 1f), .3f).SetEase(Ease.OutQuad);
			}

			StartCoroutine(HideSentence(isLeftSide));
		}
	}
	
	int sentenceToHideCountLeft = 0;
	int sentenceToHideCountRight = 0;
	IEnumerator HideSentence(bool isLeftSide)
	{
		if(isLeftSide)
		{
			sentenceToHideCountLeft++;
		}
		else
		{
			sentenceToHideCountRight++;
		}
		
		if(isLeftSide)
		{
			if (gameController != null && gameController.gameObject.activeInHierarchy)
			{
				// The shrink starts after 3.7 s and lasts 0.3 s, ending at the same 4 s mark when
				// the bubble is deactivated below. The id lets ShowSentence cancel it.
				chatMsg1.transform.DOScale(new Vector3(0f, 1f, 1f), .3f).SetEase(Ease.OutQuad).SetDelay(3.7f).SetId("Sentence1");
			}
		}
		else
		{
			if (gameController != null && gameController.gameObject.activeInHierarchy)
			{
				chatMsg2.transform.DOScale(new Vector3(0f, 1f, 1f), .3f).SetEase(Ease.OutQuad).SetDelay(3.7f).SetId("Sentence2");
			}
		}
		
		yield return new WaitForSeconds(4f);
		
		if(isLeftSide)
		{
			// The same pending-count rule as HideEmotion: only the latest sentence on a side
			// deactivates its bubble.
			if (sentenceToHideCountLeft <= 1 && gameController != null && gameController.gameObject.activeInHierarchy)
			{
				chatMsg1.gameObject.SetActive(false);
			}
			
			sentenceToHideCountLeft--;
		}
		else
		{
			if (sentenceToHideCountRight <= 1 && gameController != null && gameController.gameObject.activeInHierarchy)
			{
				chatMsg2.gameObject.SetActive(false);
			}
			
			sentenceToHideCountRight--;
		}
	}

	/// <summary>
	/// Set by RefreshLastMessageSentTime; RefreshNetworkStatus measures the local player's delay
	/// from this moment.
	/// </summary>
	DateTime myLastMsgSentTime;
	public void RefreshLastMessageSentTime ()
	{
		myLastMsgSentTime = DateTime.Now;
	}

	double myLastMsDifference;
	public void RefreshNetworkStatus(bool isNoSignal)
	{
		if(isNoSignal)
		{
			if(imgSignal1.spriteName != "signal_black")
			{
				imgSignal1.spriteName = "signal_black";
			}
		}
		else
		{
			myLastMsDifference = (DateTime.Now - myLastMsgSentTime).TotalMilliseconds;

			// A negative span, possible if the system clock moves backwards, is treated as zero
			// delay.
			if(myLastMsDifference < 0)
			{
				myLastMsDifference = 0;
			}
			
			SetNetWorkStatusDisplay(imgSignal1, myLastMsDifference);
		}
	}

	public void RefreshOpponentNetworkStatus(bool isNoSignal)
	{
		if(isNoSignal)
		{
			if(imgSignal2.spriteName != "signal_black")
			{
				imgSignal2.spriteName = "signal_black";
				lblDisconnect.gameObject.SetActive(true);
			}
		}
		else
		{
			if(imgSignal2.spriteName != "signal_green")
			{
				imgSignal2.spriteName = "signal_green";
				lblDisconnect.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Thresholds: under 300 ms green, under 800 ms yellow, otherwise red. For example, 250 gives
	/// green, 500 yellow and 900 red. The sprite is written only when its name changes.
	/// </summary>
	private void SetNetWorkStatusDisplay(UISprite sprite, double msDifference)
	{
		if (msDifference >= 0)
		{
			if (msDifference < 300)
			{
				if(sprite.spriteName != "signal_green")
				{
					sprite.spriteName = "signal_green";
				}
			}
			else if (msDifference < 800)
			{
				if (sprite.spriteName != "signal_yellow")
				{
					sprite.spriteName = "signal_yellow";
				}
			}
			else
			{
				if (sprite.spriteName != "signal_red")
				{
					sprite.spriteName = "signal_red";
				}
			}
		}
	}

	/// <summary>
	/// Indexes 0 to 3 of throwItemsCountList feed the egg, bomb, shit and tomato labels, in both
	/// the player panel and the bottom panel.
	/// </summary>
	public void RefreshThrowItemCounts()
	{
		int itemCount = gameUtil.throwItemsCountList[0];
		SetThrowItemLable(lblPlayer1EggCount, lblBottomEggCount, itemCount);

		itemCount = gameUtil.throwItemsCountList[1];
		SetThrowItemLable(lblPlayer1BombCount, lblBottomeBombCount, itemCount);

		itemCount = gameUtil.throwItemsCountList[2];
		SetThrowItemLable(lblPlayer1ShitCount, lblBottomShitCount, itemCount);

		itemCount = gameUtil.throwItemsCountList[3];
		SetThrowItemLable(lblPlayer1TomatoCount, lblBottomTomatoCount, itemCount);
	}

	public void FinishBuyThrowItemProcess()
	{
		throwItemController.FinishBuyProcess();
	}

	void SetThrowItemLable(UILabel labelCount1, UILabel labelCount2, int count)
	{
		// A count of zero or less shows the localized "buy" text instead of a number.
		if(count > 0)
		{
			labelCount1.text = count.ToString();
			labelCount2.text = count.ToString();

		}
		else
		{
			string buyText = Localization.Get("buy");
			labelCount1.text = buyText;
			labelCount2.text = buyText;
		}
	}

	/// <summary>
	/// After a 0.1 s wait, spawns the prefab under the side's animation parent and places it at
	/// that parent's origin. The opponent's copy is mirrored with an x scale of -1.
	/// </summary>
	IEnumerator PlayDrawRequestEffect(bool isMeDraw)
	{
		yield return new WaitForSeconds(0.1f);

		GameObject animObj;

		if(isMeDraw)
		{
			animObj = Instantiate(itemDrawMePrefab) as GameObject;
			if(animObj != null)
			{
				animObj.transform.parent = Player1AnimParent.transform;
				animObj.transform.localScale = new Vector3(1, 1, 1);
			}
		}
		else
		{
			animObj = Instantiate(itemDrawOpponentPrefab) as GameObject;
			if (animObj != null)
			{
				animObj.transform.parent = Player2AnimParent.transform;
				animObj.transform.localScale = new Vector3(-1, 1, 1);
			}
		}		
		
		
		if(animObj != null)
		{
			animObj.transform.localPosition = Vector3.zero;
			
			DrawRequestEffect drawEffect = animObj.GetComponent<DrawRequestEffect>();
			
			if(drawEffect != null)
			{
				drawEffect.Play();
			}
		}
	}
	
	public void Player1DrawRequest()
	{
		StartCoroutine(PlayDrawRequestEffect(true));
	}
	
	public void Player2DrawRequest()
	{
		StartCoroutine(PlayDrawRequestEffect(false));
	}

	/// <summary>
	/// Marks the opponent as reported and disables the button collider, so the report cannot be
	/// sent again from this screen.
	/// </summary>
	public void ReportedOpponent()
	{
		lblReportOpponent.text = Localization.Get("reported");
		btnReportCollider.enabled = false;
	}

	/// <summary>
	/// Online only. The button shows when the buddy manager is ready and the opponent's ID is not
	/// among the buddy names. An empty buddy list or an empty opponent ID leaves it shown, and a
	/// missing or unready buddy manager hides it.
	/// </summary>
	public void CheckToShowAddFriendButton()
	{
		if(gameUtil.isOnline)
		{
			bool shouldShow = false;
			if(gameUtil.smartFox != null && gameUtil.smartFox.BuddyManager.Inited)
			{
				shouldShow = true;
				List<Buddy> buddyList = gameUtil.smartFox.BuddyManager.BuddyList;
				if (buddyList != null && buddyList.Count > 0) {


                    string opponentName = gameSFSController.GetOpponentPlayerID();
					if(!string.IsNullOrEmpty(opponentName))
					{
						for (int i = 0; i < buddyList.Count; i++)
						{
							if (buddyList[i].Name == opponentName)
							{
								shouldShow = false;
								break;
							}
						}
					}
				} 
			}

			btnAddFriend.SetActive(shouldShow);
		}
	}

	public void BtnAddFriendClicked()
	{
		// isAddingFriend ignores repeat clicks until OnSendFriendInvitationResponse clears it. The
		// limit check passes only while friendCount is below MaxFriendCountAllowed.
		if (!isAddingFriend)
		{
			isAddingFriend = true;
			audioUtil.PlayButtonClickSound();
			if(friendUtil.friendCount > friendUtil.MaxFriendCountAllowed - 1)
			{
				string opponentGotMaxFriendMsg = Localization.Get("fd_fd_count_max");
				dialogReport.ShowOpponentSideMessage(opponentGotMaxFriendMsg);
			}
			else
			{
                gameSFSController.SendAddFriendRequest();
			}
		}
	}

    public void OnSendFriendInvitationResponse(ISFSObject sfsObj, string friendName)
    {
        // The response code defaults to 0 when the object is null or has no "rc" key. The button
        // hides and the flag clears whatever the code.
        short respCode = 0;
        if (sfsObj != null && sfsObj.ContainsKey("rc"))
        {
            respCode = sfsObj.GetShort("rc");
        }
        string message = friendUtil.GetOnSendFriendInvitationResponseMessage(respCode, friendName);

        dialogReport.ShowOpponentSideMessage(message);
        btnAddFriend.SetActive(false);
        isAddingFriend = false;
    }

	/// <summary>
	/// The bottom buttons show only for a known room group that is not currently displaying ads; a
	/// null group hides them.
	/// </summary>
	public void InitBottomPanel(RoomGroup currentRoomGroup)
	{
		InitAudioButton (currentRoomGroup);

		if (currentRoomGroup != null) {
			if (currentRoomGroup.showAds && AdsUtil.GetInstance().displayAds) {
				panBottomButtons.SetActive (false);
			} else {
				panBottomButtons.SetActive (true);
			}
		} else {
			panBottomButtons.SetActive (false);
		}
	}

	public void InitAudioButton(RoomGroup currentRoomGroup)
	{
		// A null room group or one that is not a ratio room uses the small layout: the left audio
		// button shows and the right one hides. Otherwise their visibility is left as it was.
		bool isRightSmall = false;
		if (currentRoomGroup == null) {
			isRightSmall = true;
		} else if (!currentRoomGroup.IsRatioRoom ()) {
			isRightSmall = true;
		}

		Vector3 btnPos = gameSFSController.btnChatSprite.transform.localPosition;

		if (isRightSmall) {
			btnAudioLeft.SetActive (true);
			btnAudioRight.SetActive (false);
			btnPos.x = (float)384.8;
		} else {
			btnPos.x = (float)360.6;
		}
		// The chat button takes one of two fixed x positions depending on the layout, and the
		// audio dialog is placed at the x of whichever audio button that layout uses.
		gameSFSController.btnChatSprite.transform.localPosition = btnPos;

		if (isRightSmall) {
			gameController.dialogAudio.SetPosition (btnAudioLeft.transform.localPosition.x);
		} else {
			gameController.dialogAudio.SetPosition (btnAudioRight.transform.localPosition.x);
		}
	}
}

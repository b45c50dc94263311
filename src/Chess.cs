/*
 * A Unity component for one board piece. It holds the piece's type, owner and board cell, decides
 * whether a move or capture is legal, and animates it with DOTween tweens. Init must run first
 * because it caches the UISprite that the display methods use. MoveTo and Eat update the board
 * through ReplaceGrid, which keeps this piece's grid and that cell's chess pointing at each other.
 * The indicateAfterAnim flag passes "show the indicator" from the move call to its tween
 * completion callback.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class Chess : MonoBehaviour {
	private ChessType type;
	private UISprite uiSprite;
	private Player owner;
	private Grid grid;
	/// <summary>
	/// True once Flip has run; ShowUnflip only changes the sprite while this is still false.
	/// </summary>
	private bool isFlipped;
	private bool isEaten;
	/// <summary>
	/// Written out by GetStringForSave.
	/// </summary>
	private int originalIndex;

	/// <summary>
	/// Set by MoveTo and Eat, then read and cleared in AfterMoving or AfterEating, so the indicator
	/// moves to this piece only after its slide ends.
	/// </summary>
	private bool indicateAfterAnim;

	#region class method
	public ChessType Type {
		get { return type; }
		set { type = value; }
	}
	public Grid Grid {
		get { return grid; }
		set { grid = value; }
	}
	public bool IsEaten {
		get { return isEaten; }
		set { isEaten = value; }
	}
	public bool IsFlipped {
		get { return isFlipped; }
		set { isFlipped = value; }
	}
	public int OriginalIndex {
		get { return originalIndex; }
		set { originalIndex = value; }
	}
	public Player Owner {
		get { return owner; }
		set { owner = value; }
	}
	/// <summary>
	/// Column of the occupied cell, or -1 when the piece has no cell.
	/// </summary>
	public int GetX() {
		if (grid != null) {
			return grid.x;
		} else {
			return -1;
		}
	}
	public int GetY() {
		if (grid != null) {
			return grid.y;
		} else {
			return -1;
		}
	}
	/// <summary>
	/// Caches the UISprite and resets the flip state, eaten state and scale, so it must precede
	/// Flip, ShowUnflip, SetAlpha and the tweens. In an open match every piece is flipped face up
	/// straight away.
	/// </summary>
	public void Init(ChessType _type, Player _owner) {
		type = _type;		
		owner = _owner;
		uiSprite = GetComponent<UISprite>();
		isFlipped = false;
		isEaten = false;
		transform.localScale = new Vector3(1, 1, 1);
		if (GameUtil.GetInstance().isOpenChessMatch) {
			Flip();
		}
	}
	public void Flip() {
		isFlipped = true;
		uiSprite.spriteName = GetSpriteName();		
	}
	/// <summary>
	/// Same as Flip but also plays the move sound; a null controller only skips the sound.
	/// </summary>
	public void Flip(GameController gameController) {
		if (gameController != null) {
			gameController.PlaySoundEffect(SoundEffectType.Move);
		}
		Flip();
	}
	/// <summary>
	/// Affects face-down pieces only. True previews the face at alpha 0.43; false restores the back
	/// sprite at full alpha.
	/// </summary>
	public void ShowUnflip(bool b) {
		if (isFlipped == false) {
			if (b == true) {
				uiSprite.spriteName = GetSpriteName();
				uiSprite.alpha = .43f;
			} else {
				uiSprite.spriteName = "chess_back";
				uiSprite.alpha = 1;
			}
		}
	}
	public void ShowMe() {
		uiSprite.spriteName = GetSpriteName();
	}
	/// <summary>
	/// Builds the name from the enum's integer value and the colour. For example, a red piece whose
	/// type value is 3 gives chess_3_r, or chess_3_r_s when small.
	/// </summary>
	public string GetSpriteName(bool isSmall = false) {
		string suffix = "_r";
		if (owner.isRed == false) {
			suffix = "_b";
		}
		if (isSmall) {
			suffix += "_s";
		}
		return "chess_" + (int)type + suffix;
	}
	/// <summary>
	/// Slides this piece onto _chess's cell and marks _chess eaten. A cannon attacker gets the bomb
	/// effect even when it takes a king, because for cannons the king effect is played later in
	/// HideChessEaten. Sprite depth is raised for the slide and lowered again in AfterEating.
	/// </summary>
	public void Eat(GameController gameController, Chess _chess, Grid[,] grids, bool _indicateAfterAnim) {
		if (_chess != null) {
			if (gameController != null) {
				if (type == ChessType.Cannon) {
					gameController.PlaySoundEffect(SoundEffectType.Bomb);
					gameController.PlayExplosionEffect(_chess.transform.localPosition, transform.position);
				} else if (_chess.type == ChessType.King) {
					gameController.PlaySoundEffect(SoundEffectType.KingDead);
					gameController.PlayKingKilledEffect();
				} else {
					gameController.PlaySoundEffect(SoundEffectType.Eat);
				}
			}
			uiSprite.depth++;
			indicateAfterAnim = _indicateAfterAnim;
			if (GameUtil.GetInstance().isOnline) {
				if (!indicateAfterAnim) {
					HideIndicator();
				}
			}
			transform.DOLocalMove(_chess.transform.localPosition, .3f).SetEase(Ease.OutCirc).OnComplete(AfterEating);
			// The victim of a cannon is hidden after 0.5 s. Other captures play a short 1.3 scale
			// pulse and hide the victim after 0.2 s.
			if (type == ChessType.Cannon) {
				StartCoroutine(HideChessEaten(gameController, _chess, .5f));
			} else {
				transform.DOScale(new Vector3(1.3f, 1.3f, 1.3f), .1f).SetEase(Ease.OutQuad).SetDelay(.1f);
				transform.DOScale(new Vector3(1, 1, 1.3f), .1f).SetEase(Ease.InQuad).SetDelay(.2f);
				StartCoroutine(HideChessEaten(gameController, _chess, .2f));
			}
			// The victim's coordinates are read before ReplaceGrid, while its cell still holds it.
			// ReplaceGrid then puts this piece in that cell at once, before the animation
			// finishes.
			ReplaceGrid(grids[_chess.GetX(), _chess.GetY()]);
			_chess.BeingEaten();
		}
	}
	/// <summary>
	/// Waits delay seconds, then parks the victim off-screen at y 500.
	/// </summary>
	private IEnumerator HideChessEaten(GameController gameController, Chess chessEaten, float delay) {
		yield return new WaitForSeconds(delay);
		chessEaten.transform.localPosition = new Vector3(0, 500, chessEaten.transform.localPosition.z);
		// For cannon captures the king-death effect plays here, after the delay, instead of in
		// Eat.
		if (type == ChessType.Cannon && gameController != null) {
			if (chessEaten.type == ChessType.King) {
				gameController.PlaySoundEffect(SoundEffectType.KingDead);
				gameController.PlayKingKilledEffect();
			}
		}
	}
	/// <summary>
	/// Completion callback of the capture slide: undoes the depth increase from Eat and shows the
	/// indicator if it was requested.
	/// </summary>
	private void AfterEating() {
		uiSprite.depth--;
		if (indicateAfterAnim) {
			Indicate();
			indicateAfterAnim = false;
		}
	}
	private void BeingEaten() {
		isEaten = true;
	}
	public bool IsMyChess(Player currentPlayer) {
		if (currentPlayer.isRed == owner.isRed) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Non-cannons need an orthogonally adjacent target. A cannon needs the target in the same row
	/// or column, at least two cells away, with exactly one occupied cell between; for example,
	/// from (2,1) to (2,5) it checks y = 2, 3 and 4. An adjacent target leaves the count at 0, so a
	/// cannon cannot take it. IsEatableType is applied last. This piece must have a grid.
	/// </summary>
	public bool CanEat(Chess chessToEat, Grid[,] grids) {
		bool canEat = false;
		int x = grid.x;
		int y = grid.y;
		int moveToX = chessToEat.GetX();
		int moveToY = chessToEat.GetY();
		if (type != ChessType.Cannon) {
			if (CanMoveTo(moveToX, moveToY)) {
				canEat = true;
			}
		} else {
			int chessCountInWay = 0;
			if (moveToX == x) {			// go up down
				if ((moveToY - y) >= 2) {	// go up
					for (int _y = y + 1; _y < moveToY; _y++) {
						if (grids[x, _y].chess != null) {
							chessCountInWay = chessCountInWay + 1;
						}
					}
				} else if ((moveToY - y) <= -2) {	// go down
					for (int _y = moveToY + 1; _y < y; _y++) {
						if (grids[x, _y].chess != null) {
							chessCountInWay = chessCountInWay + 1;
						}
					}
				}
			} else if (moveToY == y) {		// go left right
				if ((moveToX - x) >= 2) {	// go right
					for (int _x = x + 1; _x < moveToX; _x++) {
						if (grids[_x, y].chess != null) {
							chessCountInWay = chessCountInWay + 1;
						}
					}
				} else if ((moveToX - x) <= -2) {	// go left
					for (int _x = moveToX + 1; _x < x; _x++) {
						if (grids[_x, y].chess != null) {
							chessCountInWay = chessCountInWay + 1;
						}
					}
				}
			}
			if (chessCountInWay == 1) {
				canEat = true;
			}
		}
		if (canEat) {	
			return IsEatableType(chessToEat.Type);
		} else {
			return false;
		}
	}
	/// <summary>
	/// A plain move needs an empty target cell exactly one orthogonal step away.
	/// </summary>
	public bool CanMoveTo(Grid _grid) {
		if (_grid.chess == null && CanMoveTo(_grid.x, _grid.y)) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Only a single step along a row or a column passes; diagonals and staying in place return
	/// false.
	/// </summary>
	private bool CanMoveTo(int targetX, int targetY) {
		int x = grid.x;
		int y = grid.y;
		if (targetX == x) {
			if ((targetY - y) == 1 || (targetY - y) == -1) {
				return true;
			}
		} else if (targetY == y) {
			if ((targetX - x) == 1 || (targetX - x) == -1) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// A cannon takes any type. A soldier takes only soldiers and kings, and a king takes anything
	/// but a soldier. Every other type takes targets whose enum integer value is equal or lower.
	/// </summary>
	private bool IsEatableType(ChessType typeToEat) {
		if (type == ChessType.Cannon) {
			return true;
		}
		if (type == ChessType.Soldier) {
			if (typeToEat == ChessType.Soldier || typeToEat == ChessType.King) {
				return true;
			}
		} else if (type == ChessType.King) {
			if (typeToEat != ChessType.Soldier) {
				return true;
			}
		} else if ((int)type >= (int)typeToEat) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Starts a 0.3 s slide to the centre of the target cell, keeping the current z. The board link
	/// moves immediately, so board state is updated before the animation ends.
	/// </summary>
	public void MoveTo(GameController gameController, Grid _targetGrid, bool _indicateAfterAnim) {
		if (gameController != null) {
			gameController.PlaySoundEffect(SoundEffectType.Move);
		}
		indicateAfterAnim = _indicateAfterAnim;
		Vector2 targetChessPosition = _targetGrid.GetChessPosition();
		transform.DOLocalMove(new Vector3(targetChessPosition.x, targetChessPosition.y, transform.localPosition.z), .3f).SetEase(Ease.InOutQuad).OnComplete(AfterMoving);
		ReplaceGrid(_targetGrid);
		if (GameUtil.GetInstance().isOnline) {
			if (!indicateAfterAnim) {
				HideIndicator();
			}
		}
	}
	private void AfterMoving() {		
		if (indicateAfterAnim) {
			Indicate();
			indicateAfterAnim = false;
		}
	}
	/// <summary>
	/// Empties the old cell before claiming the new one; grid must be non-null, so the piece must
	/// already be placed.
	/// </summary>
	private void ReplaceGrid(Grid _targetGrid) {
		grid.chess = null;
		grid = _targetGrid;
		grid.chess = this;
	}
	/// <summary>
	/// Pieces of the local player (online) or of player 0 (offline) count as right side; all others
	/// are left side.
	/// </summary>
	public bool IsLeftSide() {
		GameUtil gameUtil = GameUtil.GetInstance();
		if (gameUtil.isOnline) {
			if (owner.index == gameUtil.MyIndex()) {
				return false;
			}
			return true;
		} else {
			if (owner.index == 0) {
				return false;
			}
			return true;
		}
	}
	/// <summary>
	/// Dimming sets alpha to 0.43; undimming only raises a lowered alpha back to 1.
	/// </summary>
	public void SetAlpha(bool isToDim) {		
		if (isToDim) {
			uiSprite.alpha = .43f;
		} else {
			if (uiSprite.alpha < 1) {
				uiSprite.alpha = 1;
			}
		}
	}
	/// <summary>
	/// Puts the shared indicator at a fixed offset from this cell's centre, then pops it from 0.5
	/// to 1.5 scale with an elastic ease.
	/// </summary>
	public void Indicate() {
		UISprite chessIndicator = GameUtil.GetInstance().chessIndicator;
		if (chessIndicator != null) {
			Vector2 vector = this.grid.GetChessPosition();
			chessIndicator.transform.localPosition = new Vector3(vector.x + 43, vector.y + 41, chessIndicator.transform.localPosition.z);
			chessIndicator.transform.localScale = new Vector3(.5f, .5f, 1);
			chessIndicator.transform.DOScale(new Vector3(1.5f, 1.5f, 1), 1).SetEase(Ease.OutElastic);
		}
	}
	/// <summary>
	/// Parks the shared indicator at y 500, the same off-screen height used for eaten pieces,
	/// whenever it is below y 400.
	/// </summary>
	public void HideIndicator() {
		UISprite chessIndicator = GameUtil.GetInstance().chessIndicator;
		if (chessIndicator.transform.localPosition.y < 400) {
			chessIndicator.transform.localPosition = new Vector3(chessIndicator.transform.localPosition.x, 500, chessIndicator.transform.localPosition.z);
		}
	}
	/// <summary>
	/// Serialises the original index and the flip flag; for example, index 7 face up gives 7_Y.
	/// </summary>
	public string GetStringForSave() {
		string flipStr = "N";
		if (isFlipped) {
			flipStr = "Y";
		}
		return originalIndex + "_" + flipStr;		
	}
	#endregion
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// SKELETON (being written): the board and the turns.
public class GameController : MonoBehaviour {
	public PlayerInfoController playerInfoController;
	public GameSFSController gameSFSController;
	public DialogAudio dialogAudio;
	public GameObject chessPrefab;
	public GameObject chessEatenPrefab;
	public Transform boardParent;
	public Transform chessEatenParent1;
	public Transform chessEatenParent2;
	public List<Chess> chessEatenList1;
	public List<Chess> chessEatenList2;
	public Player[] Players;
	private Grid[,] grids;
	public Grid[,] Grids { get { return grids; } }
	public bool IsPlaying { get; private set; }
	public Chess LastSelectedChess { get; private set; }
	public Chess MyLastChess { get; private set; }
	public Chess OppLastChess { get; private set; }
	public Chess OppCurrentChess { get; set; }
	public int CurrentPlayerIndex { get; private set; }

	public Grid GetGrid(int x, int y) { return grids[x, y]; }
	public Player GetPlayer(int index) { return Players[index]; }
	public void FillGrids(Chess[] chesses) { }
	public void ShowEatenChesses(bool show) { }
	public void ResetSameStepsToMove(Chess chess) { }
	public void DoMenuClickedAction() { }
	public void HideBannerAdsNow() { }
	public void DisplayBannerAdsNow() { }
	public bool BothPlayersGot2OrMoreChesses() { return false; }
	public void PlaySoundEffect(SoundEffectType type) { }
	public void PlayExplosionEffect(Vector3 victimLocalPos, Vector3 cannonWorldPos) { }
	public void PlayKingKilledEffect() { }
	public void OnPausedEvent(float secondsPaused) { }

	// Contract with GameSFSController.
	public void OnCellClicked(int x, int y) { }
	public void CreateBoard(int[] arrangement) { }
	public bool ApplyFlip(int x, int y) { return false; }
	public bool ApplyMove(int fromX, int fromY, int toX, int toY) { return false; }
	public void PassTurn() { }
	public void EndGame(int winnerIndex, EndGameType endType) { }
}

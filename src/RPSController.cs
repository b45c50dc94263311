using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// Runs a rock-paper-scissors round against a randomly choosing opponent. Enabling pops the three
/// player sprites in and unlocks input; a click locks input and slides the picked sprite up and the
/// others down, and that tween's completion chains through P2Chosen to a random opponent pick whose
/// own tween completion calls checkResult. A draw resets the sprites and unlocks input again, a win
/// or loss shrinks everything away, and while input is unlocked Update runs a countdown that ends
/// the game with a disconnect message at zero.
/// </summary>
public class RPSController : MonoBehaviour {
	public UISprite ImgP1Rock;
	public UISprite ImgP1Paper;
	public UISprite ImgP1Scissors;
	public UISprite ImgP2Rock;
	public UISprite ImgP2Paper;
	public UISprite ImgP2Scissors;
	public UILabel lblMessage;
	public UILabel lblLoading;
	public UILabel lblTimer;

	private RPSType player1RPSType;
	private RPSType player2RPSType;
	/// <summary>
	/// True only while the player may pick; it gates the click handlers and the countdown in
	/// Update.
	/// </summary>
	private bool isActive;
	/// <summary>
	/// Set only here, so the ten seconds are one budget for the instance, spent only while picking
	/// is allowed, across draws and re-enables.
	/// </summary>
	private float Totaltime = 10.0f;

	// Use this for initialization
	void Start () {
	
	}

	void OnEnable()
	{
		lblLoading.text = string.Empty;
		lblTimer.text = string.Empty;
		StartCoroutine("showRPS");
	}

	void Update()
	{
		if(!isActive)
			return;

		// The label shows the ceiling before subtracting, so 9.3 seconds left reads 10, and it
		// reads 0 only after the time has run out.
		lblTimer.text = Mathf.CeilToInt(Totaltime).ToString();
		if(Totaltime > 0.0f)
		{
			Totaltime -= Time.deltaTime;
		}
		else
		{
			Totaltime = 0.0f;
			lblTimer.text = Mathf.CeilToInt(Totaltime).ToString();
			isActive = false;
			lblMessage.text = Localization.Get("Rock-Paper-Scissors_Disconnect");
		}
	}

	/*checkResult*/
	void checkResult()
	{
		// Equal picks are a draw; the two remaining branches cover all six unequal pairs, first
		// the player's wins, then losses.
		if(player1RPSType == player2RPSType)
		{
			//draw
			lblMessage.text =  Localization.Get("Rock-Paper-Scissors_Draw");
			StartCoroutine("playbackRPS");
		}
		else
		{
			if((player1RPSType == RPSType.Rock && player2RPSType == RPSType.Scissors)
			||(player1RPSType == RPSType.Scissors && player2RPSType == RPSType.Paper)
			||(player1RPSType == RPSType.Paper && player2RPSType == RPSType.Rock))
			{
				//win
				lblMessage.text =  Localization.Get("Rock-Paper-Scissors_Win");				
				StartCoroutine("disappearAll");
			}
			else if((player1RPSType == RPSType.Scissors && player2RPSType == RPSType.Rock)
			||(player1RPSType == RPSType.Rock && player2RPSType == RPSType.Paper)
			||(player1RPSType == RPSType.Paper && player2RPSType == RPSType.Scissors))
			{
				//lose
				lblMessage.text =  Localization.Get("Rock-Paper-Scissors_Lose");				
				StartCoroutine("disappearAll");
			}
		}
	}
        
    /*p2 Chosen*/
    void P2Chosen()
    {
    	StartCoroutine("P2ChosenDelay");
    }

    /*p2ChosenDelay*/
    IEnumerator P2ChosenDelay()
    {
		lblMessage.text = string.Empty;  
		// Both the loading animation and its stop use the string form, since the animation
		// restarts itself by name each cycle.
		StartCoroutine("waitingOpponent");  
    	yield return new WaitForSeconds(1.0f);
		StopCoroutine("waitingOpponent");
		lblLoading.text = string.Empty;

    	//random rps for p2;
    	int rpsVal = Random.Range(0, 3);
    	
		// Integer Random.Range(0, 3) yields 0, 1 or 2 with even odds.
		switch(rpsVal)
		{
			case 0:
				chooseP2RPS(ImgP2Rock);
                player2RPSType = RPSType.Rock;
				break;  

			case 1:
				chooseP2RPS(ImgP2Paper);
                player2RPSType = RPSType.Paper;
				break;

			case 2:
				chooseP2RPS(ImgP2Scissors);
                player2RPSType = RPSType.Scissors;
				break;

			default:
				chooseP2RPS(ImgP2Rock);                
                player2RPSType = RPSType.Rock;
				break; 
		}
    }

	/*showRPS*/
	IEnumerator showRPS()
	{
		ImgP1Rock.transform.localScale = Vector3.zero;
		ImgP1Paper.transform.localScale = Vector3.zero;
		ImgP1Scissors.transform.localScale = Vector3.zero;

		ImgP1Rock.transform.DOScale(new Vector3(1,1,1), 0.3f).SetEase(Ease.OutBack);
		ImgP1Paper.transform.DOScale(new Vector3(1,1,1), 0.3f).SetEase(Ease.OutBack);
		ImgP1Scissors.transform.DOScale(new Vector3(1,1,1), 0.3f).SetEase(Ease.OutBack);

		yield return new WaitForSeconds (0.3f);
		lblMessage.text =  Localization.Get("Rock-Paper-Scissors_Choose");
		isActive = true;
	}

	/*choose rock paper scissors*/
	void chooseRPS(UISprite img)
	{
		isActive = false;
		
		// The opponent's turn starts from this tween's completion, 0.5 seconds later, so
		// player1RPSType, set by the click handler right after this call, is already in place.
		img.transform.DOLocalMove(new Vector3(0,100,0), 0.5f).SetEase(Ease.OutQuart).OnComplete(P2Chosen);

		if(img != ImgP1Paper)
		{
			ImgP1Paper.transform.DOLocalMoveY(-300.0f, 0.5f).SetEase(Ease.OutSine);
		}
		if(img != ImgP1Rock)
		{
			ImgP1Rock.transform.DOLocalMoveY(-300.0f, 0.5f).SetEase(Ease.OutSine);
		}
		if(img != ImgP1Scissors)
		{
			ImgP1Scissors.transform.DOLocalMoveY(-300.0f, 0.5f).SetEase(Ease.OutSine);
		}
	}

	/*choose CPU rock paper scissors*/
	void chooseP2RPS(UISprite img)
	{
		img.transform.DOLocalMove(new Vector3(0,0,0), 0.5f).SetEase(Ease.OutSine).OnComplete(checkResult);
	}

	/*playbackRPSResult*/
	IEnumerator playbackRPS()
	{
		yield return new WaitForSeconds (0.5f);
		lblMessage.text = string.Empty;  
		// Player sprites return to their row with paper at x -200, scissors at 0 and rock at 200,
		// and the opponent sprites drop to y -300 before picking is unlocked again.
		ImgP1Paper.transform.DOLocalMove(new Vector3(-200,0,ImgP1Paper.transform.localPosition.z), 0.5f).SetEase(Ease.OutSine);
		ImgP1Rock.transform.DOLocalMove(new Vector3(200,0,ImgP1Rock.transform.localPosition.z), 0.5f).SetEase(Ease.OutSine);
		ImgP1Scissors.transform.DOLocalMove(new Vector3(0,0,ImgP1Scissors.transform.localPosition.z), 0.5f).SetEase(Ease.OutSine);

		ImgP2Paper.transform.DOLocalMove(new Vector3(0,-300,ImgP2Paper.transform.localPosition.z), 0.5f).SetEase(Ease.OutSine);
		ImgP2Rock.transform.DOLocalMove(new Vector3(0,-300,ImgP2Rock.transform.localPosition.z), 0.5f).SetEase(Ease.OutSine);
		ImgP2Scissors.transform.DOLocalMove(new Vector3(0,-300,ImgP2Scissors.transform.localPosition.z), 0.5f).SetEase(Ease.OutSine);

		yield return new WaitForSeconds (0.5f);
		lblMessage.text =  Localization.Get("Rock-Paper-Scissors_Choose");
		isActive = true;
	}

	/*disappearAll*/
	IEnumerator disappearAll()
	{
		yield return new WaitForSeconds (1.0f);

		ImgP1Paper.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
		ImgP1Rock.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
		ImgP1Scissors.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
		
		ImgP2Paper.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
		ImgP2Rock.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
		ImgP2Scissors.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
		
		// isActive stays false here, so after a win or loss no further input is taken and the
		// countdown stops.
		lblMessage.text = string.Empty; 

		yield return new WaitForSeconds (0.4f);
	}

	/*waitingOpponent*/
	IEnumerator waitingOpponent()
	{
		// Adds one dot every 0.3 seconds and restarts itself, so within the one-second wait in
		// P2ChosenDelay it gets through about three stages before being stopped.
		float waitingTime = 0.3f;
		lblLoading.text = Localization.Get("Rock-Paper-Scissors_Waiting");
		yield return new WaitForSeconds (waitingTime);
		lblLoading.text = Localization.Get("Rock-Paper-Scissors_Waiting") +".";
		yield return new WaitForSeconds (waitingTime);
		lblLoading.text = Localization.Get("Rock-Paper-Scissors_Waiting") +"..";
		yield return new WaitForSeconds (waitingTime);
		lblLoading.text = Localization.Get("Rock-Paper-Scissors_Waiting") +"...";
		yield return new WaitForSeconds (waitingTime);
		StartCoroutine("waitingOpponent");
	}

/*btn Click*/
	public void OnP1RockClicked(){
		// Input is ignored until showRPS or playbackRPS has unlocked it, and after any pick or
		// timeout.
		if(!isActive)
			return;
		chooseRPS(ImgP1Rock);
        player1RPSType = RPSType.Rock;
	}
	public void OnP1PaperClicked(){
		if(!isActive)
			return;
		chooseRPS(ImgP1Paper);
        player1RPSType = RPSType.Paper;
	}
	public void OnP1ScissorsClicked(){
		if(!isActive)
			return;
		chooseRPS(ImgP1Scissors);
        player1RPSType = RPSType.Scissors;
	}
}

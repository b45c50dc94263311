/*
 * Shows a loading dialog whose message gains one, two, then three dots before clearing and
 * repeating. The cycle runs while the object is enabled, and each step lasts half a second.
 */
using UnityEngine;
using DG.Tweening;

public class DialogLoading : DialogBase {
	public UILabel lblMessage;

	private string messageText;
	private int dotCount;
	/// <summary>
	/// This starts at 0, so the first Update after enabling goes negative at once and shows a dot
	/// without waiting.
	/// </summary>
	private float timeLeftToChangeDots;
	private float timeToChangeDots = 0.5f;

	private bool isLoading;

	void OnEnable(){
		isLoading = true;
	}

	void OnDisable () {
		isLoading = false;
		DOTween.Kill("loading_cir");
	}

	protected override void Start () {
		base.Start();
		messageText = Localization.Get("loading_nd");
	}
	
	void Update () {
		if(isLoading && lblMessage != null){
			ChangeText();
		}
	}

	/// <summary>
	/// The label cycles through message+".", "..", "..." and then the bare message. The counter
	/// resets on that fourth step, so a full cycle takes about two seconds.
	/// </summary>
	private void ChangeText(){
		timeLeftToChangeDots -= Time.deltaTime;

		if(timeLeftToChangeDots < 0){
			timeLeftToChangeDots = timeToChangeDots;
			string text = string.Empty;

			if(dotCount >= 3){
				dotCount = 0;
			}else{
				if(dotCount == 0){
					text = ".";
				}else if(dotCount == 1){
					text = "..";
				}else if(dotCount == 2){
					text = "...";
				}

				dotCount++;
			}

			lblMessage.text = messageText + text;
		}
	}

}

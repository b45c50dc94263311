/*
 * A wait overlay that, while enabled, animates its localized please-wait text with trailing dots
 * every half second.
 */
using UnityEngine;

public class DialogPurchasing : MonoBehaviour {
	public GameObject imgBackground;
	public UILabel lblMessage;
	
	private string messageText;
	private float timeToChangeDots = 0.5f;
	private int dotCount = 0;
	private float timeLeftToChangeDots;
	private bool isLoading = false;

	void OnEnable()
	{
		isLoading = true;
		imgBackground.SetActive(true);
	}
	
	void OnDisable()
	{
		isLoading = false;
	}
	
	void Start () {
		messageText = Localization.Get("pls_wait");
	}
	
	void Update () {
		if (isLoading && lblMessage != null)
		{
			ChangeText();
		}
	}
	
	private void ChangeText()
	{
		// timeLeftToChangeDots starts at 0, so the first Update after enabling changes the text at
		// once. The cycle is one, two, then three dots, then none, because reaching 3 resets
		// dotCount with an empty suffix. That makes a four-step loop lasting 2 s.
		timeLeftToChangeDots -= Time.deltaTime;
		if (timeLeftToChangeDots < 0)
		{
			timeLeftToChangeDots = timeToChangeDots;
			string dotText = string.Empty;
			
			if (dotCount >= 3)
			{
				dotCount = 0;
			}
			else
			{
				if (dotCount == 0)
				{
					dotText = ".";
				}
				else if (dotCount == 1)
				{
					dotText = "..";
				}
				else if (dotCount == 2)
				{
					dotText = "...";
				}
				dotCount++;
			}
			lblMessage.text = messageText + dotText;
		}
	}
	
	/// <summary>
	/// Hides the background as well as the dialog; OnDisable then stops the animation.
	/// </summary>
	public void HideDiaolog()
	{
		imgBackground.SetActive(false);
		this.gameObject.SetActive(false);
	}
}

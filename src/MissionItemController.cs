/*
 * Renders one daily-mission row and forwards its button click to the Mission, which drives the row
 * back through the button-state methods. A loading flag blocks repeated clicks while a reward
 * request is pending.
 */
using UnityEngine;

public class MissionItemController : MonoBehaviour {
	public UISprite imgIcon;
	public UILabel lblDescription;
	public UISlider progressBar;
	public UILabel lblProgressBarValue;
	public UILabel lblReward;
	public UISprite imgButton;
	public UILabel lblButton;

	private Mission mission;
	private GUIMission guiMission;
	private GUIRoomController guiRoomController;
    /// <summary>
    /// Set while a reward request is pending; OnButtonClicked ignores clicks while it is true.
    /// </summary>
    private bool isLoading = false;

	void Start () {
	}
	
	public void InitObjectReference(GUIRoomController _guiRoomController, GUIMission _guiMission, Mission _mission)
	{
		guiRoomController = _guiRoomController;
		mission = _mission;
		guiMission = _guiMission;
	}

	public void RefreshContent()
	{
		if (mission != null) {
			mission.SetMissionItemController (this);
		}
	}

	public void SetButtonState(bool hasReward)
	{
		if (hasReward) {
			imgButton.spriteName = "btn_large_r";
			lblButton.text = Localization.Get ("mission_get_reward");
		} else {
			imgButton.spriteName = "btn_large_b";
			lblButton.text = Localization.Get ("mission_do");
		}
	}
	
	public void ResetButton()
	{
		imgButton.spriteName = "btn_large_b";
		lblButton.text = Localization.Get ("mission_do");
		// Resets the text colour as well, undoing the grey set by SetButtonToFinished.
		lblButton.color = new Color (0.92f, 0.91f, 0.44f);
	}

	public void SetButtonToFinished()
    {
		imgButton.spriteName = "bg_standard";
		lblButton.text = Localization.Get ("mission_finished");
		lblButton.color = new Color (0.7f, 0.7f, 0.7f);
    }

	public void PlayCoinEffect()
	{
		if (guiMission != null && mission != null) {
			// Plays the coin effect with the amount that GetRewardCoinsForThisLevel returns.
			guiMission.PlayCoinEffect(mission.GetRewardCoinsForThisLevel());
		}
	}

    public void SetButtonIsLoading(bool _isLoading)
    {
        isLoading = _isLoading;
        // Clearing the flag leaves the label text as it is, which is why
        // SetButtonToNoLoadingAfterFailedToGetReward restores the reward text itself.
        if (isLoading)
        {
            lblButton.text = Localization.Get("loading");
        }
    }

    public void SetButtonToNoLoadingAfterFailedToGetReward()
    {
        SetButtonIsLoading(false);
        lblButton.text = Localization.Get("mission_get_reward");
    }

	public void OnButtonClicked()
	{
		// Needs InitObjectReference to have run first; until then mission is null and clicks do
		// nothing.
		if (mission != null && !isLoading) {
			mission.OnButtonClicked(guiRoomController, guiMission);
		}
	}
}

/*
 * Shows one system mail in a dialog. SetContent picks a layout from the mail's one-letter type and
 * fills the title, message and action-button labels from localized templates. ButtonActionClicked
 * later passes the same mail to guiSystemMail to claim it or mark it read. The isSubmitting flag
 * blocks repeat clicks: for the five known types it stays set after the hand-off until
 * EndSubmitting or OnEnable clears it, while blank content clears it and just hides the dialog.
 * SetContent must run before the action button is used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class DialogSystemMail : DialogBase
{
	public GUISystemMail guiSystemMail;
	
	public UILabel lblTitle;
	public UILabel lblMessage;
	public UILabel lblButtonAction;
	
	/// <summary>
	/// Mail last passed to SetContent; while null, the action button only hides the dialog.
	/// </summary>
	private SystemMail mail;

	/// <summary>
	/// Set on the first action click so that further clicks during the delay or the pending request
	/// are ignored.
	/// </summary>
	private bool isSubmitting = false;

	void OnEnable()
	{
		// Clears a flag left set by an earlier showing whose request never reached EndSubmitting.
		isSubmitting = false;
	}

	public void SetContent(SystemMail _mail)
	{
		mail = _mail;

		if (mail != null)
		{
			switch (mail.MailType)
			{
			case "R":
				SetReferralContent();
				break;
				
			case "C":
				SetCoinsRewardContent();
				break;
				
			case "P":
				SetPunishmentContent();
				break;

			case "B":
				SetReportedPlayerBeingPunishedContent();
				break;

			case "G":
				SetGlobalMailContent();
				break;
				
			// Unknown types blank all labels, so the action button will only close the dialog.
			default:
				ResetContent();
				break;
			}
		}
		else
		{
			ResetContent();
		}

		// A message of 51 characters or more is left-aligned; shorter ones are centered.
		if (lblMessage.text.Length > 50)
		{
			lblMessage.alignment = NGUIText.Alignment.Left;
		}
		else
		{
			lblMessage.alignment = NGUIText.Alignment.Center;
		}
	}
	
	private void SetReferralContent()
	{
		lblTitle.text = Localization.Get("fd_refer");
		lblButtonAction.text = Localization.Get("fc_get");
				
		string msg = string.Empty;
		if (mail != null)
		{		
			GameUtil gameUtil = GameUtil.GetInstance();
			
			// A bonus of zero or less uses the single-reward template; otherwise the template also
			// gets the bonus and a day count.
			if (mail.ReferralBonus <= 0)
			{
				msg = Localization.Get("m_msg_refer_1");
				msg = msg.Replace("%", gameUtil.GetCoinsStr(mail.ReferralReward));
			}
			else
			{
				msg = Localization.Get("m_msg_refer_2");
				msg = msg.Replace("%", gameUtil.GetCoinsStr(mail.ReferralReward));
				msg = msg.Replace("#", gameUtil.GetCoinsStr(mail.ReferralBonus));
				
				// Each bonus index step adds five days: index 0 gives 5 and index 2 gives 15.
				int days = (mail.ReferralBonusIndex + 1) * 5;
				msg = msg.Replace("~", days.ToString());
			}
		}
		
		lblMessage.text = msg;
	}
	
	private void SetCoinsRewardContent()
	{
		lblTitle.text = Localization.Get("m_reward");
		lblButtonAction.text = Localization.Get("fc_get");
		
		// Reads mail without a null check, which relies on SetContent routing here only with a
		// mail.
		string msg = Localization.Get("m_msg_coin_rd");
		msg = msg.Replace("%", mail.CoinsReward.ToString());

		// A positive reason code selects a keyed suffix, so code 3 reads 'm_coin_r3'; zero or less
		// appends the generic reward text.
		if (mail.CoinsRewardReasonCode > 0)
		{
			msg += Localization.Get("m_coin_r" + mail.CoinsRewardReasonCode);
		}
		else
		{
			msg += Localization.Get("m_reward");
		}

		lblMessage.text = msg;
	}

	private void SetPunishmentContent()
	{
		lblTitle.text = Localization.Get("m_punishment");
		lblButtonAction.text = Localization.Get("ok");
		
		string msg = Localization.Get("m_punishment_msg_d1") + "\n";

		string reason = string.Empty;

		// Types 1 to 4 each name a report reason; any other type leaves the reason blank.
		switch (mail.PunishmentType)
		{
		case 1:
			reason = Localization.Get("report_speech");
			break;
			
		case 2:
			reason = Localization.Get("report_sexual");
			break;
			
		case 3:
			reason = Localization.Get("report_cheat");
			break;
			
		case 4:
			reason = Localization.Get("report_slow");
			break;
		}

		msg += reason + "\n\n";

		msg += Localization.Get("m_punishment_msg_is") + "\n";
		
		string punishment = string.Empty;
		// Same 1 to 4 range: type 2 reads 'm_punishment_2' with '%' replaced by the hours, and
		// other types add no punishment text.
		if (mail.PunishmentType > 0 && mail.PunishmentType < 5)
		{
			punishment = Localization.Get("m_punishment_" + mail.PunishmentType);
			punishment = punishment.Replace("%", mail.PunishmentHours.ToString());
		}

		msg += punishment;

		msg += "\n\n";

		msg += Localization.Get("m_punishment_msg_note");

		lblMessage.text = msg;
	}

	private void SetReportedPlayerBeingPunishedContent()
	{
		lblTitle.text = Localization.Get("m_b_punished");
		lblButtonAction.text = Localization.Get("ok");

		StringBuilder sb = new StringBuilder();
		
		sb.Append(Localization.Get("m_b_punished_msg_sd"));
		// Runs while the builder holds only the first template, so only that text gets the player
		// name.
		sb = sb.Replace("#", mail.PunishedPlayerName);

		sb.Append("\n\n");
		sb.Append(Localization.Get("m_b_punished_reason"));
		
		switch (mail.PunishmentType)
		{
		case 1:
			sb.Append(Localization.Get("report_speech"));
			break;
			
		case 2:
			sb.Append(Localization.Get("report_sexual"));
			break;
			
		case 3:
			sb.Append(Localization.Get("report_cheat"));
			break;
			
		case 4:
			sb.Append(Localization.Get("report_slow"));
			break;
		}

		sb.Append("\n");
		sb.Append(Localization.Get("m_b_punished_punish"));

		if (mail.PunishmentType > 0 && mail.PunishmentType < 5)
		{
			sb.Append(Localization.Get("m_punishment_" + mail.PunishmentType));
			// Replaces '%' in everything built so far, not only in the appended punishment text.
			sb = sb.Replace("%", mail.PunishmentHours.ToString());
		}

		lblMessage.text = sb.ToString();
	}

	private void SetGlobalMailContent()
	{
		lblTitle.text = Localization.Get("m_b_global_mail");
		lblButtonAction.text = Localization.Get("ok");

		// Global mail shows its own text as is, with no template.
		lblMessage.text = mail.Message;
	}

	private void ResetContent()
	{
		lblTitle.text = string.Empty;
		lblMessage.text = string.Empty;
		lblButtonAction.text = string.Empty;
	}
	
	public void ButtonActionClicked()
	{
		if (isSubmitting == false)
		{
			isSubmitting = true;

			AudioUtil.GetInstance().PlayButtonClickSound();
			StartCoroutine(ButtonActionClickedCoroutine());
		}
	}
	
	private IEnumerator ButtonActionClickedCoroutine()
	{
		// The short wait lets the click sound play first; the close button uses the same delay.
		yield return new WaitForSeconds(0.1f);
		
		// Empty button text means ResetContent ran, so there is nothing to claim and the dialog
		// only closes.
		if (lblButtonAction.text != string.Empty && mail != null)
		{
			switch (mail.MailType)
			{
			case "R":
				guiSystemMail.GetReferralReward(mail);
				break;
				
			case "C":
				guiSystemMail.GetCoinsReward(mail);
				break;
				
			case "P":
				// Punishment notices and global mail only need marking read; the flag passed is
				// true only for global mail.
				guiSystemMail.MailRead(mail, false);
				break;

			case "B":
				guiSystemMail.MailRead(mail, false);
				break;

			case "G":
				guiSystemMail.MailRead(mail, true);
				break;
				
			default:
				isSubmitting = false;
				HideDialog(false);
				break;
			}
		}
		else
		{
			isSubmitting = false;
			HideDialog(false);
		}
	}

	public void EndSubmitting()
	{
		// For the five handled types, only this method or OnEnable lets the action button work
		// again.
		isSubmitting = false;
	}
	
	public void ButtonCloseClicked()
	{
		// Not guarded by isSubmitting, so the dialog can close while an action is still pending.
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(ButtonCloseClickedCoroutine());
	}
	
	private IEnumerator ButtonCloseClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		HideDialog(false);
	}
}

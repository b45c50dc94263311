/*
 * Fills one mail row's icon, title, description and button label according to the mail's type
 * code. SetContent keeps the mail for the page's click handler. For a null mail or an unknown type
 * it blanks the row and returns false, so the page attaches no click handler to that row.
 */
using UnityEngine;

public class SystemMailRowController : MonoBehaviour {
	public UISprite imgIcon;
	public UILabel lblTitle;
	public UILabel lblDescription;
	public UILabel lblButtonText;
	private SystemMail mail;

	public SystemMail Mail {
		get {
			return mail;
		}
	}

	public bool SetContent(SystemMail _mail) {
		bool rs = true;
		mail = _mail;
		if (mail != null) {
			// Type codes R, C, P, B and G each have their own layout, and any other code resets
			// the row.
			switch (mail.MailType) {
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
			default:
				rs = false;
				ResetContent();
				break;
			}
		} else {
			rs = false;
			ResetContent();
		}
		return rs;
	}

	private void SetReferralContent() {
		// A referral that carries a bonus uses a different icon.
		if (mail.ReferralBonus > 0) {
			imgIcon.spriteName = "icon_R2";
		} else {
			imgIcon.spriteName = "icon_R";
		}

		lblButtonText.text = Localization.Get ("fc_visit", true);
		lblTitle.text = Localization.Get ("fd_refer", true);
		string desc = Localization.Get ("mail_msg_coin", true);
		// The % placeholder gets reward plus bonus with group separators in the current culture;
		// for example, 1500 + 500 shows 2,000.
		lblDescription.text = desc.Replace ("%", string.Format("{0:#,###0}", (mail.ReferralReward + mail.ReferralBonus)));
	}

	private void SetCoinsRewardContent() {
		imgIcon.spriteName = "icon_0";
		lblButtonText.text = Localization.Get ("fc_visit", true);
		lblTitle.text = Localization.Get ("m_reward", true);
		lblDescription.text = Localization.Get ("m_msg_coin_r", true);
	}

	private void SetPunishmentContent() {
		imgIcon.spriteName = "icon_P";
		lblButtonText.text = Localization.Get ("fc_visit", true);
		lblTitle.text = Localization.Get ("m_punishment", true);
		string punishmentContent = Localization.Get ("m_punishment_msg_s", true);
		// The reason text is appended only for types 1 to 4; any other type leaves just the base
		// message.
		switch (mail.PunishmentType) {
		case 1:
			punishmentContent += Localization.Get ("report_speech", true);
			break;
		case 2:
			punishmentContent += Localization.Get ("report_sexual", true);
			break;
		case 3:
			punishmentContent += Localization.Get ("report_cheat", true);
			break;
		case 4:
			punishmentContent += Localization.Get ("report_slow", true);
			break;
		}
		lblDescription.text = punishmentContent;
	}

	private void SetReportedPlayerBeingPunishedContent() {
		imgIcon.spriteName = "icon_P";
		lblButtonText.text = Localization.Get ("fc_visit", true);
		lblTitle.text = Localization.Get ("m_b_punished", true);
		string punishmentContent = Localization.Get ("m_b_punished_msg_s", true);
		// The # placeholder is replaced by the punished player's name.
		punishmentContent = punishmentContent.Replace ("#", mail.PunishedPlayerName);
		lblDescription.text = punishmentContent;
	}

	private void SetGlobalMailContent() {
		imgIcon.spriteName = "icon_P";
		lblButtonText.text = Localization.Get ("fc_visit", true);
		lblTitle.text = Localization.Get ("m_b_global_mail", true);
		string content = mail.Message ?? string.Empty;
		// Newlines become spaces, and anything over 20 characters is cut to 20 plus two dots. For
		// example, a 30-character message shows its first 20 characters followed by "..".
		content = content.Replace ("\n", " ");
		if (!string.IsNullOrEmpty (content) && content.Length > 20) {
			content = content.Substring (0, 20) + "..";
		}
		lblDescription.text = content;
	}

	private void ResetContent() {
		imgIcon.spriteName = "icon_0";
		lblButtonText.text = string.Empty;
		lblTitle.text = string.Empty;
		lblDescription.text = string.Empty;
	}
}

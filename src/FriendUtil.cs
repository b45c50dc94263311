using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Invitation;
using Sfs2X.Entities;
using Sfs2X;
using Sfs2X.Requests;

public class FriendUtil {

	public User friend;
	public Invitation invitation;

	private static FriendUtil instance;
	//True when the buddy list in lobby(not in game)  should update(re-init).
	public bool needInitBuddyList = true;
	public readonly int MaxFriendCountAllowed = 10;
	public short friendCount = 0;

	public FriendUtil() {
	}
		
	private void Init(){
	}
		
	public static FriendUtil GetInstance()
	{
		if (instance == null) {
			instance = new FriendUtil ();
			instance.Init ();
		}
		return instance;
	}

	public void SendAddFriendRequest(SmartFox smartFox, GameUtil gameUtil, long friendID, string friendName, int friendPhotoIDInt,short currentFriendCount){
		// Sends nothing unless connected and logged in; the caller gets no result in that case.
		if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn) {
			ISFSObject requestParams = new SFSObject();
			requestParams.PutLong ("fi", friendID);//receiverId
			requestParams.PutUtfString ("fn", friendName);//receiverName
			requestParams.PutInt ("fp", friendPhotoIDInt);//fpdi
			// The sender's current friend count goes with the request.
			requestParams.PutShort ("mf", currentFriendCount);
			requestParams.PutUtfString ("mn", gameUtil.me.NickName);//senderName
			requestParams.PutInt ("mp", gameUtil.GetPhotoIDInt (gameUtil.me.PhotoId));//senderPhotoId

			smartFox.Send (new ExtensionRequest ("fd.sfi", requestParams));
		}
	}

	//resultCode should be larger than 0, -1, -2, or -3.
	public string GetOnSendFriendInvitationResponseMessage(short resultCode,string friendName){
		string message = string.Empty;

		if (resultCode > 0) {//The invitation was sent to server successfully.
			message = Localization.Get ("fd_request_1");
			message = message.Replace ("#", friendName);
		} else if (resultCode == -1) {//The invitation is repeated.
			message = Localization.Get ("fd_request_01");
			message = message.Replace ("#", friendName);
		}else if (resultCode == -2) {//This user has alerady added to my friend list.
			message = Localization.Get ("fd_request_02");
			message = message.Replace ("#", friendName);
		}else if (resultCode == -3) {//The number of the invitations send by this user reached the max.
			// This message takes no name, so no replacement is done.
			message = Localization.Get ("fd_request_03");
		} else {//A error is catched on Server.
			// Zero and any code below -3 fall here.
			message = Localization.Get ("fd_request_0");
		}
		return message;
	}
}

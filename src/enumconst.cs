/// <summary>
/// Declares game-wide enums for piece ranks and scores, AI actions, pages, game and end-game kinds,
/// messages, sounds, thrown items and reconnection steps. Several set explicit numbers, which
/// integer uses depend on.
/// </summary>
public enum ChessType {
	Soldier = 1,
	Cannon = 2,
	Horse = 3,
	Car = 4,
	Elephant = 5,
	General = 6,
	King = 7,
	/// <summary>
	/// None sits at 99, outside the piece ranks 1 to 7.
	/// </summary>
	None = 99
}

public enum AIActionType{
	FlipChess,
	MoveChess,
}


public enum ChessScore {
	Soldier = 200,
	Cannon = 420,
	Horse = 380,
	/// <summary>
	/// From Car upward, each score is twice the one before plus one: 761×2+1 = 1523, 1523×2+1 =
	/// 3047, and 3047×2+1 = 6095.
	/// </summary>
	Car = 761,
	Elephant = 1523,
	General = 3047,
	King = 6095,
	Basic = 50,
}

public enum ThreatScore{
	Basic = 50,
}

public enum PromotionType{
	None = 0,
	Popular = 1,
	Suggested = 2,
}

#region GamePage
public enum GamePage {
	MainMenu,
	Rooms,
	Lobby,
	Ranking,
	Settings,
	// RB START 
	Shop,
	InGame,
	Friends,
	Privacy,
	Referral,
	SystemMail,
	Profile,
	Mission,
	DailyReward
	// RB END
}

#endregion

#region GameType 
public enum GameType {
	QuickPlay,
	FriendInvitor,
	FriendInvitee,
	// RB START
	PlayAgainInvitor = 4,
	PlayAgainInvitee = 5,
	// RB END
}
#endregion

#region MatchPage
public enum MatchPage {
	Normal,
	Competition,
}
#endregion

// RB START
public enum EndGameType {
	Normal = 0,
	TimesUp  = 1,
	Resign = 2,
	Draw = 3,
	PlayerExit = 4,
}
// RB END

#region BoardMessageType
public enum BoardMessageType {
	DrawRequest=0,
	DrawRejected=1,
	ResignConfirm=2,
	Pass=3
	}
#endregion

#region DialogMessageType
public enum DialogMessageType {
	NetworkError=0,
	CannotMoveSameSteps=1,
	NoFlipEatCountExceed=2,
	PublicMessage=3,
	PlayAgainInvitationRejected=5,
	PlayAgainInvitationAutoRejected=6,
	GameEnded=7,
	GeneralMessage=8,
	CompetitionTimeNotYet=9,
}
#endregion


#region SoundEffectType
public enum SoundEffectType {
	Move=0,
	Eat=1,
	Bomb=2,
	KingDead=3
}
#endregion

#region ThrowItemType
public enum ThrowItemType {
	Egg = 0,
	Bomb=1,
	Shit=2,
	Tomato=3
}
#endregion

/// <summary>
/// This enum has no access modifier, so it is internal to its assembly.
/// </summary>
enum RPSType {
	Rock = 1,
	Paper = 2,
	Scissors = 3
}




#region ReconnectionType
public enum ReconnectionType {
	None = -1,
	// RB START
	GetDailyRewardData = 0,
	SignDailyReward,
	GetReferralData,
	EnterReferralCode,
	GetSystemMailData,
	MailReferralClicked,
	MailCoinsRewardClicked,
	MailReadClicked,
	InitBuddyList,
	SearchFriend,
	SendAddFriendRequest,
	GetFriendMessageCount,
	GetFriendMessages,
	AcceptFriendInvitation,
	RejectFriendInvitation,
	RemoveFriendRequestMessage,
	DeleteFriend,
	ChallengeFriend,
	ReSignInDailyReward
	// RB END
}
#endregion

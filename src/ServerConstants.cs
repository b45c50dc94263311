/*
 * Collects short string codes in one class with no instance state. Values ending in a dot sit
 * under the existing class-name heading, and the others are command or field codes. The two
 * buddy-variable names are built when the type initializes, by prefixing
 * SFSBuddyVariable.OFFLINE_PREFIX from the SFS2X library.
 */
using Sfs2X.Entities.Variables;
 
public class ServerConstants{
 
	//class name
	public const string ACT_INIT   = "in.";
	public const string ACT_GAME   = "ga.";
	public const string COUNT_Z             = "ctz";
	// cheating constants
	public const string ADD_FREE_COINS = "af";
	public const string DISABLE_LOGIN	= "dsl";
	public const string ACT_DAILY_REWARD   	= "dr.";
	public const string GET_DAILY_REWARD_DATA   = "rd";
	public const string DAILY_REWARD_SIGN   = "ds";
	public const string DAILY_REWARD_RESIGNIN = "rr";
	public const string ACT_REFERRAL        = "ar.";
	public const string GET_REFERRAL_DATA   = "ra";
	public const string ENTER_REFERRAL_CODE = "er";
	public const string ACT_SYSTEM_MAIL     = "as.";
	public const string GET_SYSTEM_MAILS    = "gs";
	public const string MAIL_REFERRAL_CLICKED = "mr";
	public const string MAIL_COINS_R_CLICKED  = "mi";
	public const string MAIL_READ_CLICKED   = "md";
	public const string ACT_FRIEND          = "fd.";
	public const string GET_FRIEND_RECORDS  = "gfr";
	public const string SEARCH_FRIEND       = "sf";
	public const string SEND_FRIEND_INVIT   = "sfi";
	public const string GET_FD_MESSAGE_COUNT= "gmc";
	public const string GET_FRIEND_MESSAGES = "gfm";
	public const string ACCEPT_FRIEND_INVIT = "afi";
	public const string REJECT_FRIEND_INVIT = "rfi";
	public const string REMOVE_FD_REQ_MSG   = "rfr";
	public const string DELETE_FRIEND       = "dfd";
	/// <summary>
	/// The SFS2X offline prefix marks this as an offline buddy variable, and the field is set
	/// during type initialization rather than at compile time.
	/// </summary>
	public static readonly string BUDDYVAR_PHOTO_ID = SFSBuddyVariable.OFFLINE_PREFIX + "pi";
	public static readonly string BUDDYVAR_COINS = SFSBuddyVariable.OFFLINE_PREFIX + "cn";
	/// <summary>
	/// This differs from MAIL_COINS_R_CLICKED ("mi") only by the trailing dot. ACT_DAILY_REWARD and
	/// DRAW_REQUEST differ the same way, as do ACT_GAME and GET_ACHIEVEMENT, so the dot must be
	/// kept when editing these.
	/// </summary>
	public const string ACT_MISSION		= "mi.";
	public const string DAILY_MISSION_GET_REWARD	= "dmr";
	public const string GET_MY_RECORD       = "gr";
	public const string INIT_ME             = "i";
	public const string ALIVE               = "al";
	public const string INIT_GAME           = "ig";
	public const string BOARD_INITED        = "bi";
	public const string START_GAME          = "sg";
	public const string SET_LAST_GAME_DISCON= "sd";
	public const string FLIP_CHESS          = "fc";
	public const string EAT_CHESS           = "ec";
	public const string MOVE_CHESS          = "mc";
	public const string PLAYER_EXIT         = "pe";
	public const string PASS                = "pa";
	public const string DRAW_REQUEST        = "dr";
	public const string DRAW_REPLY          = "dy";
	public const string RESIGN              = "rs";
	public const string SEND_EMOTION        = "se";
	public const string SEND_DEFINDED_SENTENCE= "sds";
	public const string SEND_SENTENCE       = "sst";
	public const string THROW_ITEM          = "thi";
	public const string BUY_THROW_ITEM      = "bti";
	public const string REPORT_OPPONENT     = "ro";
	public const string GET_ACHIEVEMENT     = "ga";
	public const string SET_BET_RATIO       = "sb";
	public const string I_HAVE_TIMESUP      = "ht";
	public const string GET_REJOIN_DATA     = "gd";
	public const string FORCE_REJOIN        = "fr";
	public const string CHEATING            = "ch";
	/// <summary>
	/// Same text as the suffix of BUDDYVAR_PHOTO_ID; the two differ only by the offline prefix.
	/// </summary>
	public const string PLAYER_INDEX        = "pi";
	public const string SENDER_INDEX        = "si";
	public const string TIME_PASSED         = "tm";
	public const string PLAYAGAIN_WANT      = "pgw";
	public const string PLAYAGAIN_EXIT      = "pgx";
	public const string PLAYAGAIN_ROOM      = "/pg_rm";
	public const string ROOM_ID          = "ri";
	public const string PASSWORD      = "pw";
 
 
}

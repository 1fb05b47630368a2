/*
 * Gathers compile-time constants and static tables that are shared across the game: server and
 * bundle endpoints for each environment, game limits, item type and item id codes, tutorial
 * progress values and flag ids, and user-facing message texts. The environment selectors and debug
 * switches are static fields rather than consts, so they can change at run time. The nested
 * ITEM_TYPE enum and ITEM class give named aliases for some of the item constants.
 */
using UnityEngine;

public class Define
{
	public const string	MAIL_CONTACT_AS		= "support@towergame.example";

	public const int	NEW_TUTORIAL		= 1;
	public const int	TEST_TUTORIAL		= 0;

	public const bool	ad_use_banner		= false;

	public const bool	ad_use_inters		= false;

	public const bool	ad_use_movie		= true;

	public const string	version_str			= "version 1.0.1";

	public const bool	is_debug_version	= false;

	public const int	android_ver			= 11;		// Android Native Plugin バージョン基準値
	public const int	ios_ver				= 10;		// iOS Native Plugin バージョン基準値

	public const string version_ext			= "A 2017/04/25 ";

	/// <summary>
	/// ab_version is built into the production bundle and voice paths, so changing it moves both of
	/// them to a new directory.
	/// </summary>
	public const string ab_version			= "0.4";

	/// <summary>
	/// There is one API endpoint per environment; the bundle and voice paths below follow the same
	/// three-way split.
	/// </summary>
	public const string dev_server_url			= "http://dev.towergame.example/api_call.php";
	public const string stg_server_url			= "http://stg.towergame.example/api_call.php";
	public const string prod_server_url			= "https://towergame.example/api_call.php";

	public const string dev_ab_server_url		= "http://dev.towergame.example/AssetBundles/";
	public const string stg_ab_server_url		= "http://stg.towergame.example/AssetBundles/";
	/// <summary>
	/// A concatenation of const strings is itself const and is evaluated at compile time.
	/// </summary>
	public const string prod_ab_server_url		= "https://cdn.towergame.example/tower/" + Define.ab_version + "/AssetBundles/";

	public const string dev_voice_server_url	= "http://dev.towergame.example/AssetBundles/other/voice/";
	public const string stg_voice_server_url	= "http://stg.towergame.example/AssetBundles/other/voice/";
	public const string prod_voice_server_url	= "https://cdn.towergame.example/tower/" + Define.ab_version + "/AssetBundles/other/voice/";

	public const string jump_url_android		= "https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID";
	public const string jump_url_ios			= "https://itunes.apple.com/jp/app/%E6%AF%8E%E6%97%A5%E3%81%93%E3%81%A4%E3%81%93%E3%81%A4%E4%BF%BA%E3%82%BF%E3%83%AF%E3%83%BC/YOUR_IOS_APP_ID?l=ja&ls=1&mt=8";

	public const int	FIG_REED			= 10000;
	public const int	FIG_MAX				= 20;			// ヘッダに持たせた最大数
	public const int	FORMATION_MAX		= 4;
	public const int	TEMO_MAX			= 15;
	public const int	ISLAND_ID_MAX		= 13;			// とりあえず13あるんだ

	public const int	BP_RECOVERY_TIME	= 10*60;
	/// <summary>
	/// BPWin's BPWIN_MAX reserves gauge objects for five points (1 + 5*2), which matches this
	/// value.
	/// </summary>
	public const int	BP_MAX				= 5;

	/// <summary>
	/// Holds the same id, 3, as ITEM_ID_AP_RECOVERY below; BPWin uses the latter.
	/// </summary>
	public const int	ITEM_BP_RECOVERY	= 3;			// 回復薬のアイテムID

	public const int	MAP_MAX				= 12;


	public const int	BATTLE_WAIT_MAX		= 100 * 1000;	// バトル演出待ち 100秒(単位はミリ秒)
	public const int	GET_ITEM_MAX		= 200;			// 回収できるアイテムの上限
	public const int	BATTLE_CONTINUE_JEWEL= 50;			// 継続ジュエル

	/// <summary>
	/// The codes are not contiguous; 2 and 13 have no member in the ITEM_TYPE enum below.
	/// </summary>
	public const int	ITEM_TYPE_ITEM			= 1;		// item_type::回復薬など
	public const int	ITEM_TYPE_CHAR		  	= 2;		// item_type::CHAR
	public const int	ITEM_TYPE_SOCIAL_JEWEL	= 13;		// item_type::ジュエル（有料）
	public const int	ITEM_TYPE_GAME_JEWEL	= 14;		// item_type::ジュエル（無料）
	public const int	ITEM_TYPE_MATERIAL	  	= 15;		// item_type::素材
	public const int	ITEM_TYPE_ORB	  		= 16;		// item_type::オーブ

	public const int	ITEM_ID_AP_RECOVERY	= 3;			// 回復薬
	public const int	KENKI_MAX			= 100;			// 現在の剣キ回復値
	public const int	BOOST_DAY			= 1;
	public const int	AREA_LOCK_DAY		= 1;

	public const int	FIRST_RECOVERY		= 60;			// 回収率1段目の問題
	public const int	SECOND_RECOVERY		= 70;			// 回収率2段目の問題
	public const int	THIRD_RECOVERY		= 80;			// 回収率3段目の問題
	public const int	CRANE_RECOVERY		= 90;

	public const int	RECOVERY_UPDATE_SECOND	= 60;		// APゲージ１目盛りの回復秒数
	public const int	RECOVERY_AD				= 4000;		// 広告を見たら回復がｗ
	public const int	RECOVERY_ITEM			= 8000;		// アイテム使ったら回復力

	public const int	BossHSpeed				= 1;		// 事件解決どんだけ回収能力あるのよ…

	/// <summary>
	/// Kinds of loading wait, numbered 0 to 2.
	/// </summary>
	public const int	NOW_LOADING_SERVER		= 0;		// サーバー通信
	public const int	NOW_LOADING_SCENE		= 1;		// シーンロード
	public const int	NOW_LOADING_OTHER		= 2;		// その他

	public const int	CHAR_CRANE				= 30;
	public const int	CHAR_NEKO				= 26;
	public const int	CHAR_TRACK				= 27;
	public const int	CHAR_CONTAINER			= 29;
	public const int	CHAR_SOIL_IMPROVEMENT	= 28;
	public const int	CHAR_DEMOLITION			= 5;		// 解体師
	public const int	CHARA_TRAN				= 34;
	public const int	CHARA_SCIIVA			= 35;

	/// <summary>
	/// The values increase by rarity in the same order as rareNameTbl, from N to LR.
	/// </summary>
	public const int	AddOrbN					= 10;		// Nオーブ
	public const int	AddOrbR					= 50;		// Rオーブ
	public const int	AddOrbSR				= 100;		// SRオーブ
	public const int	AddOrbSSR				= 1000;		// SSRオーブ
	public const int	AddOrbLR				= 10000;	// LRオーブ

	// チュートリアル進行値
	public const int	TUTORIAL_HOME01		= 0;
	/// <summary>
	/// Progress values run from 0 to 15 in order; TUTORIAL_END and TUTORIAL_JEWEL lie well outside
	/// that range.
	/// </summary>
	public const int	TUTORIAL_SCROLL		= 1;
	public const int	TUTORIAL_MAIN01		= 2;
	public const int	TUTORIAL_TOWER		= 3;
	public const int	TUTORIAL_HOME02		= 4;
	public const int	TUTORIAL_ORGANZE	= 5;
	public const int	TUTORIAL_ORGANZE2	= 6;
	public const int	TUTORIAL_ORGANZE3	= 7;
	public const int	TUTORIAL_HOME03		= 8;
	public const int	TUTORIAL_GACHA		= 9;
	public const int	TUTORIAL_GACHA2		= 10;
	public const int	TUTORIAL_FORMATION	= 11;
	public const int	TUTORIAL_FORMATION2	= 12;
	public const int	TUTORIAL_FORMATION3	= 13;
	public const int	TUTORIAL_GET		= 14;
	public const int	TUTORIAL_GET2		= 15;
	public const int	TUTORIAL_END		= 99;	// チュートリアルを終了する値
	public const int	TUTORIAL_JEWEL		= 300;	// ヒント専用にしておく、ジュエル進行値

	// チュートリアルフラグID
	public const int	TUTORIAL_FLAG_TIRED		= 0;
	/// <summary>
	/// Flag ids run from 0 to 9 without gaps.
	/// </summary>
	public const int	TUTORIAL_FLAG_ROULETTE	= 1;
	public const int	TUTORIAL_FLAG_BATTLE_WIN= 2;
	public const int	TUTORIAL_FLAG_BATTLE_MAP= 3;
	public const int	TUTORIAL_FLAG_BATTLE01	= 4;
	public const int	TUTORIAL_FLAG_BATTLE02	= 5;
	public const int	TUTORIAL_FLAG_BATTLE03	= 6;
	public const int	TUTORIAL_FLAG_BATTLE04	= 7;
	public const int	TUTORIAL_FLAG_BATTLE05	= 8;
	public const int	TUTORIAL_FLAG_BATTLE06	= 9;

	// エフェクトグループNo
	public const int	EFFECT_GROUP_CRANE_BASKET	= 1;		// クレーン攻撃用エフェクト
	public const int	EFFECT_GROUP_MINE_DUST		= 2;		// CHAR_DIUST
	public const int	EFFECT_GROUP_SERVENT		= 3;		// サーベント

	static public bool is_debug = false;
	static public bool is_jalnotia = false;
	static public bool is_abe = false;

//データサーバ環境切り替えよう
//開発、ステージング、製品
	static public int server_dir = 0;
	/// <summary>
	/// Unlike the URL constants these are mutable statics, so the environment can be switched at
	/// run time.
	/// </summary>
	static public int ab_server_dir = 0;
	static public int voice_server_dir = 0;

	static public bool error_dialog_dir_is_debug = false;


	//秘密の鍵
	static public int[] privateKey = new int[] {
		0, 0, 0, 0, 0, 0, 0, 0		// YOUR_PRIVATE_KEY
	};

	/// <summary>
	/// Indexes: 0 prompt, 1 wrong password, 2 too short, 3 too long, 4 ID missing. The prompt asks
	/// for 6 to 12 half-width alphanumeric characters.
	/// </summary>
	static public string[] takeOverMsg = new string[] {
		"端末引継ぎのためのIDを発行します。\n半角英数字6文字以上、12文字以内で\nパスワードを設定してください。",
		"パスワードが違います。\n端末引継ぎのためのIDを発行します。\n半角英数字6文字以上、12文字以内で\nパスワードを設定してください。",
		"6文字以下です。\n端末引継ぎのためのIDを発行します。\n半角英数字6文字以上、12文字以内で\nパスワードを設定してください。",
		"13文字以上です。\n端末引継ぎのためのIDを発行します。\n半角英数字6文字以上、12文字以内で\nパスワードを設定してください。",
		"引継ぎIDが入力されていません。\n引継ぎ登録にて発行された\n引継ぎIDを入力してください。",
	};

	/// <summary>
	/// Index 0 is the prompt and index 1 is the wrong ID or password message.
	/// </summary>
	static public string[] takeOverExeMsg = new string[] {
		"端末引継ぎのためのIDとパスワードを\n入力してください。",
		"ＩＤ、またはパスワードが間違ってい\nます。\n確認し、再度入力してください。"
	};

	static public string[] takeOverSuccessMsg = new string[] {
		"引継ぎが完了しました。\n引き続き『毎日こつこつ俺タワー』を\nお楽しみください。"
	};

	static public string notInstallTW = "Twitterアプリがインストールされていません。\nインストールしてください。";
	static public string notInstallFB = "FaceBookアプリがインストールされていません。\nインストールしてください。";

	/// <summary>
	/// Indexes 0 to 4 run from the lowest rarity to the highest.
	/// </summary>
	static public string [] rareNameTbl = {
		"N", "R", "SR", "SSR", "LR"
	};

	static public string [] attrNameTbl = {
		"BLUE", "GRAY", "GREEN", "RED", "VIOLET", "YELLOW"
	};

	static public string itemName = "回復薬";

	/// <summary>
	/// The allowed name length is 2 to 8 characters; index 0 is the prompt, 1 too short and 2 too
	/// long.
	/// </summary>
	static public string[] inputNameMsg = new string[] {
		"2文字以上8文字以内で\n名前を入力してください。",
		"1文字以下です。\n2文字以上8文字以内で\n名前を入力してください。",
		"9文字以上です。\n2文字以上8文字以内で\n名前を入力してください。"
	};

	/// <summary>
	/// 10 rows of 5 columns, read as [row, column]; each row rises in even steps, for example by 5
	/// in row 0 and by 10 in row 1.
	/// </summary>
	static public int [,] LimitBreakTbl = new int[,]{
		{10,  15,  20,  25,  30},
		{10,  20,  30,  40,  50},
		{20,  25,  30,  35,  40},
		{20,  30,  40,  50,  60},
		{30,  35,  40,  45,  50},
		{30,  40,  50,  60,  70},
		{40,  45,  50,  55,  60},
		{40,  50,  60,  70,  80},
		{50,  55,  60,  65,  70},
		{50,  60,  70,  80,  90}
	};

	/// <summary>
	/// Has the same 10-by-5 shape as LimitBreakTbl; rows repeat in pairs and the last column is
	/// always 0.
	/// </summary>
	static public int [,] LimitBreakNextTbl = new int[,]{
		{50,   100,   150,   200,     0},
		{50,   100,   150,   200,     0},
		{200,  300,   500,   800,     0},
		{200,  300,   500,   800,     0},
		{500,  1000,  1500,  2000,    0},
		{500,  1000,  1500,  2000,    0},
		{2000, 4000,  6000,  8000,    0},
		{2000, 4000,  6000,  8000,    0},
		{10000,15000, 20000, 30000,   0},
		{10000,15000, 20000, 30000,   0}
	};

	/// <summary>
	/// Item types as the server numbers them.
	/// </summary>
	public enum ITEM_TYPE
	{
		/// <summary>
		/// Members take the constants' values, so CONSUME is 1 and ORB is 16; casting 2 or 13 gives
		/// an unnamed value.
		/// </summary>
		CONSUME		= ITEM_TYPE_ITEM,
		RECAST_KEY	= ITEM_TYPE_GAME_JEWEL,
		MAT			= ITEM_TYPE_MATERIAL,
		ORB			= ITEM_TYPE_ORB,
	}

	/// <summary>
	/// Ids of the ITEM_TYPE.CONSUME items.
	/// </summary>
	public class ITEM
	{
		/// <summary>
		/// AP_POTION is 3 through ITEM_ID_AP_RECOVERY, the id that BPWin sends to the server.
		/// </summary>
		public const int	EXP_POTION	= 1;					// 回復薬
		public const int	SPIN		= 2;					// ルーレットチケット
		public const int	AP_POTION	= ITEM_ID_AP_RECOVERY;	// AP回復薬
	}

	/// <summary>
	/// There is no member for 0, so default(MOBILE) has no name.
	/// </summary>
	public enum MOBILE : int
	{
		IPHONE	= 1,
		ANDROID	= 2
	};
}

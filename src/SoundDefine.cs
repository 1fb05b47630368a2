using UnityEngine;

/// <summary>
/// Sound numbers for SoundManager; several names share a number (OK and CHAR_CHANGE are both 5, BUY
/// and JEWEL_BUY 57, HOME and MAIN 8), so changing one changes what both play.
/// </summary>
public class SoundDefine {
	//SE
	public const int	SE_OK =								5;	//決定
	public const int	SE_CANCEL =							2;	//キャンセル
	public const int	SE_CHAR_CHANGE =					5;	//キャラクタ切り替え（start）
	public const int	SE_LEVEL_UP =						71;	//レベルアップ
	public const int	SE_LEVEL_CAP =						73;	//上限値達成
	public const int	SE_SWITCH =							7;	//チェックボックス、スイッチ、トグル
	public const int	SE_BUY =							57;	//「購入する」決定音
	public const int	SE_JEWEL_BUY =						57;	//「ジュエル」購入
	public const int	SE_TAKING_OVER =					6;	//ジュエル引き継ぎ力
	public const int	SE_BOSS_JUMP =						34;	//ボスジャンプ
	public const int	SE_BOSS_WARNING =					20;	//ボス楽曲警告音
	public const int	SE_BATTLE_DAMAGE =					28;	//撃破時
	public const int	SE_BATTLE_ATTACK =					21;	//通常攻撃
	public const int	SE_BATTLE_FINAL_ATTACK =			43;	//吸収攻撃
	public const int	SE_BATTLE_APPEAR =					52;	//サーヴァント登場時
	public const int	SE_GACHA_TAP =						92;	//召喚画面を「タップ」した時
	public const int	SE_TOWER_LEAVE_INFO =				64;	//爆弾魔に関する警告
	public const int	SE_TOWER_CHARGE =					202;	//敵の仕込みが作動した時
	public const int	SE_FIRE_WORK_A =					200;	//花火発射音
	public const int	SE_FIRE_WORK_B =					201;	//花火演出音
	public const int	SE_SIZAI_APPEAR_BLUE =				32;	//青礼装召喚時
	public const int	SE_SIZAI_APPEAR_GRAY =				12;	//灰礼装召喚時
	public const int	SE_SIZAI_APPEAR_GREEN =				29;	//緑礼装召喚時
	public const int	SE_SIZAI_APPEAR_RED =				1;	//赤礼装召喚時
	/// <summary>
	/// Shares 2 with SE_CANCEL.
	/// </summary>
	public const int	SE_SIZAI_APPEAR_VIOLET =			2;	//紫礼装召喚時
	public const int	SE_SIZAI_COLLECT =					16;	//礼装獲得時（指で擦る音）

	//BGM
	public const int	BGM_TITLE =	33;		//TITLEシーンBGM
	public const int	BGM_ROLE =	62;		//役割一覧シーンBGM
	public const int	BGM_HOME =	8;		//メインシーンBGM
	public const int	BGM_MAIN =	8;		//メインシーンBGM
	/// <summary>
	/// Same number as SE_BATTLE_ATTACK but a BGM entry; the two tables are separate number spaces
	/// only if the player treats them so.
	/// </summary>
	public const int	BATTLE_SELECT_NO = 21;	//戦闘選択時BGM
	public const int	BATTLE_BGM_NO = 18;		//戦闘BGM
	public const int	BATTLE_BOSS_BGM_NO = 13;//戦闘ボスBGM
	public const int	BATTLE_WIN_BGM_NO = 10;	//戦闘勝利BGM
	public const int	BATTLE_LOSE_BGM_NO = 30;//戦闘敗北BGM

	// ====================================SEの各レベル===================================

	public const float SE_VOLUME_PARAM = 300f;
}

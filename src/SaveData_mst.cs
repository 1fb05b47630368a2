/*
 * Serializable containers that gather master-data tables from the DataBase namespace into six
 * groups, each field holding the rows of one table type.
 */
using UnityEngine;
using System;
using System.CodeDom;


using System.Runtime.Serialization.Formatters.Binary;


using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using DataBase;

// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class MstGroup01 : SaveData_base {
	/// <summary>
	/// Arrays start null; a group holds its tables only after they are assigned or deserialized.
	/// </summary>
	public MstSystem[] system;
	public MstVersion[] version;
}
// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class MstGroup02 : SaveData_base {
	public MstCharacter[] character;
	public MstForge[] forge;
	public MstForgeParam[] forge_param;
}
// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class MstGroup03 : SaveData_base {
	public MstShop[] shop;
	public MstSocialMoneyShop[] social_money_shop;
	public MstLogin[] login;
	public MstGacha[] gacha;
	public MstGachaItem[] gacha_item;
    public MstBonus[] bonus;
}
// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class MstGroup04 : SaveData_base {
	public MstPolicy[] policy;
	public MstPrivacy[] privacy;
	public MstExepisode[] exepisode;
	public MstEpisode[] episode;
}
// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class MstGroup05 : SaveData_base {
	public MstMap[] map;
	public MstMapParam[] map_param;
	public MstEventTrigger[] event_trigger;
	public MstTutorial[] tutorial;
	/// <summary>
	/// Holds rows of the same type that loadData walks to download voice bundles and read their
	/// clips.
	/// </summary>
	public MstLoadData[] load_data;
}
// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class MstGroup06 : SaveData_base {
	public MstBattleStage[] battle_stage;
	public MstBattleWave[] battle_wave;
	public MstBoss[] boss;
	public MstBossAction[] boss_action;
	public MstBossBonus[] boss_bonus;
	public MstEnemy[] enemy;
	public MstBattleHelp[] battle_help;
}

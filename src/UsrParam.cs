/*
 * Serializable container for the user's records: entry and option objects, plus arrays of players,
 * formations, items, collections, shop entries, stage records, maps, extra episodes, battle maps
 * and mail.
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
public class UsrParam : SaveData_base {
	public UsrEntry entry;
	public UsrOption option;
	public UsrPlayer[] player;
	public UsrFormation[] formation;
	public UsrItem[] item;
	public UsrCollection[] collection;
	public UsrShop[] shop;
	public UsrStageRecord[] stagerecord;
	public UsrMap[] map;
	public UsrExepisode[] exepisode;
	public UsrBattleMap[] battleMap;
	public UsrMail[] mail;

	public string mail_last_get_date_str;

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize()
    {
		// Replaces every field with a new object or a zero-length array, and the date string with
		// an empty one, so code iterating the arrays sees no entries rather than null.
		entry = new UsrEntry();
		option = new UsrOption();
		player = new UsrPlayer[0];
		formation = new UsrFormation[0];
		item = new UsrItem[0];
		collection = new UsrCollection[0];
		shop = new UsrShop[0];
		stagerecord = new UsrStageRecord[0];
		map = new UsrMap[0];
		exepisode = new UsrExepisode[0];
		battleMap = new UsrBattleMap[0];
		mail = new UsrMail[0];
		mail_last_get_date_str = string.Empty;
	}
}

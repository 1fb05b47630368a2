/*
 * Serializable save records deriving from SaveData_base: a sample record whose constructor fills
 * its fields with fixed values, a user identity record, lists of owned IDs, and option settings.
 */
using System;
using System.CodeDom;

using UnityEngine;

using System.Runtime.Serialization.Formatters.Binary;


using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class SaveData0 : SaveData_base {
	public int serialVersionUID;
	public int a;
	public float b;
	public Vector3 c;
	public Vector3[] cbuf;
	public string str;
	public string str2;
	public int[] pbuf;
	public string recording_date;		/// バトルの統計情報を記録した日付


	/// <summary>
	/// Sets c to (6, 7, 8), all 16 cbuf entries to (2.2, 3.3, 4.4), serialVersionUID to 5 and pbuf
	/// to 64 zeros; recording_date stays null.
	/// </summary>
	public SaveData0()
	{
		a = 12346;
		b = 9.8765f;
		c.x = 6.0f;
		c.y = 7.0f;
		c.z = 8.0f;
		cbuf=new Vector3[16];
		for(int i=0; i<16; ++i){
			cbuf[i].x = 2.2f;
			cbuf[i].y = 3.3f;
			cbuf[i].z = 4.4f;
		}
		this.str   = "バージョン２にアップグレードしました。";
		this.str2  = "バージョン３にアップグレードしました。";
		this.serialVersionUID = 5;
		pbuf = new int[64];
	}

}

// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class SaveData1 : SaveData_base {
	public int user_id;
	public int player_id;
	public string social_id;
	public int transfer_version_info;
	public int login_bonus_flag;
	public int ex_flag;
	
	
	/// <summary>
	/// Starts every field at a fixed number or string rather than at zero.
	/// </summary>
	public SaveData1()
	{
        this.user_id = 12345;
		this.player_id = 6789;
		this.social_id = "10111213 ";
		this.transfer_version_info = 141516;
		this.login_bonus_flag = 171819;
		this.ex_flag = 202122;
	}
}

// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class SaveData2 : SaveData_base {
	/// <summary>
	/// None of these arrays has an initializer, so each stays null until it is assigned or
	/// deserialized.
	/// </summary>
	public int[] m_itemIDData;            //女神の加護で取得したアイテムのIDリスト.
	public int[] m_accessoryIDData;       //所持アクセサリのIDリスト.
	public int[] m_costumeIDData;         //所持コスチュームのIDリスト.
	public int[] m_comboIDData;           //所持コンボ進化のIDリスト.
	public int[] m_evoAccessoryIDData;    //所持進化用アクセサリのIDリスト.
}

// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class SaveDataOption : SaveData_base {
	/// <summary>
	/// Every setting defaults to zero until it is set.
	/// </summary>
	public int bgm;
	public int se;
	public int voice;
	public int notification;
	public short facebook_disable;
	public short twitter_disable;
	public short stp;
	public short safe;
}

/*
 * Serializable record of a few session values: a new-map flag, an identifier string, an
 * extra-episode flag, and episode, cursor and mode numbers.
 */
using UnityEngine;
using System;
using System.CodeDom;


using System.Runtime.Serialization.Formatters.Binary;


using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class OtherParam : SaveData_base {
    public bool NewMapFlag;
	public string serializeUserId = "";
	public bool ExEpisode;
	public int EpisodeId;
	public int UnitCursor;
	public int AdvanceMode;

	/// <summary>
	/// Resets every field to false, zero or an empty string.
	/// </summary>
	public void Initialize()
    {
        NewMapFlag = false;
		serializeUserId = "";
		this.ExEpisode = false;
		EpisodeId = 0;
		UnitCursor = 0;
		AdvanceMode = 0;
	}
}

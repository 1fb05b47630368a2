/*
 * Serializable snapshot of the player's place in the game: the enabled scene name, story and map
 * progress, battle map state, material positions, rotations and IDs, and login time. Initialize
 * resets the scene and progress fields, while the array fields keep the sizes set by their
 * initializers.
 */
using UnityEngine;
using System;
using System.CodeDom;


using System.Runtime.Serialization.Formatters.Binary;


using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

// デシリアライズしたとき必要。直列化するバージョンの指定
[System.Serializable]
public class SuspendParam : SaveData_base {
	/// <summary>
	/// Shared length of the four material arrays.
	/// </summary>
	private const int	MATERIAL_MAX = 1000;
	
	/// <summary>
	/// 有効化してるシーン名
	/// </summary>
	public	string	Scene;
	public	DateTime	FinalTime;
	public	bool	ExEpisode;
	public	bool	OpeningFlag;
	public	int		OpeningStep;
	public	int		EpisodeId;
	public	bool	NewMapFlag;
	public	bool	BattleMapFlag;
	public	int 	battleMapId;
	public	int 	battleStageId;											/// <summary> ストーリー進行をこのステージ名で記録 </summary>
	public	bool	ClearFlag;												/// <summary> オープニング読み込みでクリアしているか </summary>

	public	bool	HomeToMapFlag = true;
	public	string	BattleMapBack = "";

	public	int[]	materialCount = new int[8];
	
	public	int[]	loadDataFlag = new int[100];
	public	float[]	MaterialPositionX = new float[SuspendParam.MATERIAL_MAX];
	public	float[]	MaterialPositionY = new float[SuspendParam.MATERIAL_MAX];
	public	float[]	MaterialRotate = new float[SuspendParam.MATERIAL_MAX];
	public	int[]	MaterialIds = new int[SuspendParam.MATERIAL_MAX];

	public	int[]	AppearMineIds = new int[16];

	public	double	addMaterial;					/// バトルでの撃破時の掘り進み量
	public	DateTime	oldLoginDate;		/// ログイン日時


	public bool loadDataAllFlag;				///全ボイスファイル読み込みフラグ

	public string	urlParam;		/*起動時のURLパラメーター*/
	public int build_tower_connect_status;

	/// <summary>
	/// Resets the scene to title and the story and map progress to defaults; the arrays, FinalTime,
	/// loadDataAllFlag and build_tower_connect_status keep their current values.
	/// </summary>
	public void Initialize()
    {
		Scene = "title";
		this.ExEpisode = false;
		OpeningFlag = false;
		this.ClearFlag = false;
		OpeningStep = 0;
		EpisodeId = 0;
		NewMapFlag = false;
		addMaterial = 0;
		// Sets a fixed past date rather than leaving DateTime's default.
		oldLoginDate = new System.DateTime(2000, 1, 1);

		HomeToMapFlag = true;				//==応変
		BattleMapFlag = false;
		BattleMapBack = "";
		
		battleMapId = 0;					//==応変
		battleStageId = 0;					//==応変

		urlParam = "";
	}

}

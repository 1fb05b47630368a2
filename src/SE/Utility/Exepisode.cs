/*
 * Decides which master drift-story (漂流物語) entries the player has unlocked. Initialize stores
 * references to the master and user arrays and must run before GetEnableExepisode, which reads
 * those fields. For each master entry, a matching user record decides the result from its new_flag
 * alone. Without one, the entry must pass four checks: the special condition, the required
 * collection characters, the reached stage and tower, and the character levels, which LevelCheck
 * tests. Passing entries come back in master-array order.
 */
using UnityEngine;

namespace SE.Utility
{
	/// <summary>
	/// 漂流物語の開放条件を確認するためのクラス
	/// </summary>
	public class Exepisode
	{
		//サーバ情報へのポインタ
		private DataBase.MstExepisode[] mstExepisode;	//マスタ漂流物語情報
		private DataBase.UsrPlayer[] usrPlayer; //所持キャラクター情報
		private DataBase.UsrCollection[] usrCollection;	//所持図鑑情報
		private DataBase.UsrExepisode[] usrExepisode;	//所持漂流物語情報
		private SuspendParam suspendParam;

		/// <summary>
		/// コンストラクタ	
		/// </summary>
		public Exepisode()
		{
		}

		/// <summary>
		/// 漂流物語の開放条件のチェックに使用する情報の初期化
		/// </summary>
		/// <param name="mst_exepisode">マスタ漂流物語情報</param>
		/// <param name="usr_player">所持キャラクター情報</param>
		/// <param name="usr_map">所持マップ情報</param>
		/// <param name="usr_collection">所持図鑑情報</param>
		/// <param name="usr_exepisode">所持漂流物語情報</param>
		public void Initialize(	DataBase.MstExepisode[] mst_exepisode,
								DataBase.UsrPlayer[] usr_player,
								DataBase.UsrMap[] usr_map,
								DataBase.UsrCollection[] usr_collection,
								DataBase.UsrExepisode[] usr_exepisode)
		{
			// Only references are kept, so GetEnableExepisode sees the caller's arrays as they are
			// when it runs.
			this.mstExepisode = mst_exepisode;
			this.usrPlayer = usr_player;
			this.usrCollection = usr_collection;
			this.usrExepisode = usr_exepisode;

			//ここ以降のスクリプトで使われる値だけ一時的に保存しておきます
			this.suspendParam = UserParameter.Instance.GetSuspendParameter();
		}

		/// <summary>
		/// 開放済みの漂流物語を取得する
		/// </summary>
		/// <returns>開放済みの漂流物語</returns>
		public DataBase.MstExepisode[] GetEnableExepisode()
		{
			// Counts the entries written so far; it is both the next free slot in the buffer and
			// the final result length.
			int nowCount = 0;
			// The result buffer is sized to the master array, so every enabled episode fits.
			DataBase.MstExepisode[] enableMstExepisode = new DataBase.MstExepisode[mstExepisode.Length];
			// Only the first nowCount slots survive the copy at the end, so these placeholder
			// objects never reach the caller.
			for (int i = 0; i < enableMstExepisode.Length; i++)
			{
				enableMstExepisode[i] = new DataBase.MstExepisode();
			}

			// Entry
			DataBase.UsrEntry entry = UserParameter.Instance.GetEntry();

			//マスタ漂流物語を参照
			foreach (DataBase.MstExepisode oneExepisode in mstExepisode)
			{
				//済みかどうか
				DataBase.UsrExepisode usrEpisode = System.Array.Find<DataBase.UsrExepisode>(usrExepisode, delegate(DataBase.UsrExepisode m) { return m.episode_id == oneExepisode.episode_id; } );

				//次回開放データが存在する時
				if (usrEpisode != null)
				{
					// With a user record, new_flag 0 adds the entry and any other value skips it,
					// and none of the checks below run.
					if (usrEpisode.new_flag == 0)
					{
						enableMstExepisode[nowCount] = oneExepisode;
						nowCount++;
					}
				}
				//次回開放データが存在しない時
				else
				{
					//特殊条件別チェック
					switch(oneExepisode.special_condition)
					{
					//特殊条件なし
					case 0:
						break;
					// Any nonzero special_condition needs tutorial_id of at least 13 and island_id
					// of at least 2; for example tutorial 13 with island 1 skips the entry.
					default:
						if (entry.tutorial_id < 13)
						{
							// A continue inside a switch moves the enclosing foreach on to the
							// next master entry.
							continue;	//特殊でまだ開放されていないので次へ
						}
						if (entry.island_id < 2)
						{
							continue;	//特殊でまだ開放されていないので次へ
						}
						break;
					}

					//条件キャラクターがあるかチェック
					switch(oneExepisode.need_character_condition)
					{
					//全部条件
					case 0:
						// All-mode needs every nonzero need_character id to be in the collection
						// as a character item; zero ids are ignored, so an entry with all three at
						// zero passes.
						if (oneExepisode.need_character1 != 0)
						{
							//図鑑に登録されているかどうか
							if (System.Array.FindIndex<DataBase.UsrCollection>(usrCollection, delegate(DataBase.UsrCollection m) { return m.item_type == Define.ITEM_TYPE_CHAR && m.item_id == oneExepisode.need_character1; }) < 0)
							{
								continue;	//条件未達成なので次へ
							}
						}
						if (oneExepisode.need_character2 != 0)
						{
							//図鑑に登録されているかどうか
							if (System.Array.FindIndex<DataBase.UsrCollection>(usrCollection, delegate(DataBase.UsrCollection m) { return m.item_type == Define.ITEM_TYPE_CHAR && m.item_id == oneExepisode.need_character2; }) < 0)
							{
								continue;	//条件未達成なので次へ
							}
						}
						if (oneExepisode.need_character3 != 0)
						{
							//図鑑に登録されているかどうか
							if (System.Array.FindIndex<DataBase.UsrCollection>(usrCollection, delegate(DataBase.UsrCollection m) { return m.item_type == Define.ITEM_TYPE_CHAR && m.item_id == oneExepisode.need_character3; }) < 0)
							{
								continue;	//条件未達成なので次へ
							}
						}
						break;
					//いずれか条件
					default:
						// Any-mode needs at least one nonzero id in the collection; with all three
						// ids at zero, needFlag stays false and the entry is skipped.
						bool needFlag = false;
						if (oneExepisode.need_character1 != 0)
						{
							//図鑑に登録されているかどうか
							if (System.Array.FindIndex<DataBase.UsrCollection>(usrCollection, delegate(DataBase.UsrCollection m) { return m.item_type == Define.ITEM_TYPE_CHAR && m.item_id == oneExepisode.need_character1; }) >= 0)
							{
								needFlag = true;
							}
						}
						if (oneExepisode.need_character2 != 0)
						{
							//図鑑に登録されているかどうか
							if (System.Array.FindIndex<DataBase.UsrCollection>(usrCollection, delegate(DataBase.UsrCollection m) { return m.item_type == Define.ITEM_TYPE_CHAR && m.item_id == oneExepisode.need_character2; }) >= 0)
							{
								needFlag = true;
							}
						}
						if (oneExepisode.need_character3 != 0)
						{
							//図鑑に登録されているかどうか
							if (System.Array.FindIndex<DataBase.UsrCollection>(usrCollection, delegate(DataBase.UsrCollection m) { return m.item_type == Define.ITEM_TYPE_CHAR && m.item_id == oneExepisode.need_character3; }) >= 0)
							{
								needFlag = true;
							}
						}
						if (needFlag == false)
						{
							continue;	//条件未達成なので次へ
						}
						break;
					}

					// Each failed check below sets this false and then skips the entry with
					// continue.
					bool conditionFlag = true;

					//攻略ステージチェック
					if (oneExepisode.reach_stage != 0)
					{
						// reach_tower is checked only when reach_stage is nonzero; for example
						// reach_stage 3 and reach_tower 5 against island 3 and tower 4 skips the
						// entry.
						if (entry.island_id < oneExepisode.reach_stage)
						{
							conditionFlag = false;
							continue;	//攻略段数に達しないので次へ
						}
						if (entry.tower_num < oneExepisode.reach_tower)
						{
							conditionFlag = false;
							continue;	//攻略階層に達しないので次へ
						}
					}

					//使用キャラクター１
					if (oneExepisode.character1 != 0 && oneExepisode.level_type1 != 0)
					{
						// Find returns null when the player has no such character, and LevelCheck
						// then fails. The check is skipped when the character id or level_type is
						// zero.
						DataBase.UsrPlayer chracterData = System.Array.Find<DataBase.UsrPlayer>(usrPlayer, delegate(DataBase.UsrPlayer m) { return m.character_id == oneExepisode.character1; } );
						if (!LevelCheck(chracterData, oneExepisode.level_type1, oneExepisode.level1))
						{
							conditionFlag = false;
							continue;
						}
					}
					//使用キャラクター２
					if (oneExepisode.character2 != 0 && oneExepisode.level_type2 != 0)
					{
						DataBase.UsrPlayer chracterData = System.Array.Find<DataBase.UsrPlayer>(usrPlayer, delegate(DataBase.UsrPlayer m) { return m.character_id == oneExepisode.character2; } );
						if (!LevelCheck(chracterData, oneExepisode.level_type2, oneExepisode.level2))
						{
							conditionFlag = false;
							continue;
						}
					}
					//使用キャラクター３
					if (oneExepisode.character3 != 0 && oneExepisode.level_type3 != 0)
					{
						DataBase.UsrPlayer chracterData = System.Array.Find<DataBase.UsrPlayer>(usrPlayer, delegate(DataBase.UsrPlayer m) { return m.character_id == oneExepisode.character3; } );
						if (!LevelCheck(chracterData, oneExepisode.level_type3, oneExepisode.level3))
						{
							conditionFlag = false;
							continue;
						}
					}

					if (conditionFlag)
					{
						enableMstExepisode[nowCount] = oneExepisode;
						nowCount++;
					}
				}
			}

			// Trims the buffer to the entries that passed, keeping master order.
			DataBase.MstExepisode[] ret = new DataBase.MstExepisode[nowCount];
			System.Array.Copy (enableMstExepisode, ret, nowCount);

			return ret;
		}

		/// <summary>
		/// 指定のレベルに達しているかチェックする
		/// </summary>
		/// <param name="subjectPlayer">チェック対象のキャラクター</param>
		/// <param name="levelType">レベルの種類</param>
		/// <param name="level">達しているかのレベル</param>
		/// <returns>レベルに達しているかどうか</returns>
		public bool LevelCheck(DataBase.UsrPlayer subjectPlayer, int levelType, int level)
		{
			// Starts as passed, so a levelType outside 1 to 6 matches no case and returns true for
			// any non-null player.
			bool retFlag = true;

			//Nullチェック
			if (subjectPlayer == null)
			{
				// A character the player does not have never meets a level requirement.
				return false;
			}

			// Each type compares one level field against the required value and passes when the
			// field is equal or greater; for example type 1 with move_level 4 against level 5
			// fails, while move_level 5 passes.
			switch (levelType)
			{
			//移動
			case 1:
				if (subjectPlayer.move_level < level)
				{
					retFlag = false;
				}
				break;
			//労働
			case 2:
				if (subjectPlayer.work_level < level)
				{
					retFlag = false;
				}
				break;
			//稼動限界
			case 3:
				if (subjectPlayer.stamina_level < level)
				{
					retFlag = false;
				}
				break;
			//回収
			case 4:
				if (subjectPlayer.recovery_level < level)
				{
					retFlag = false;
				}
				break;
			//生産
			case 5:
				if (subjectPlayer.temo_level < level)
				{
					retFlag = false;
				}
				break;
			//人口
			case 6:
				if (subjectPlayer.max_level_num < level)
				{
					retFlag = false;
				}
				break;
			}

			return retFlag;
		}
	}
}

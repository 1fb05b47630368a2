namespace SE.Utility
{
	using System;
	using System.Collections.Generic;
	using DataBase;
	using SE.NetClient;

	/// <summary>
	/// おってけてけ回復: recovery over time, by the server's clock. A worker (param_type SERVENT) is
	/// tired below 10% hp, as TemotteManager judges it; when it tires, its temo_recovery_date_ is set
	/// to the time it will have recovered, hp_max / recovery seconds on, and once that date has
	/// passed it is back to full hp and helpers. BP rises by one per Define.BP_RECOVERY_TIME.
	/// Only static members; SceneBase also names it as a field type, so the class is not static.
	/// </summary>
	public class TemotteRecovery
	{
		/// <summary>
		/// Set by SceneBase while the scene is main, home or map; Init and Recovery act only then.
		/// </summary>
		public static bool recoveryFlag = false;

		/// <summary>
		/// One row per worker, by player_id: seconds from tiring to recovered, and whether it was
		/// tired when last looked at.
		/// </summary>
		private class RecoveryData
		{
			public float recovery_sec;
			public bool is_tired;
		}
		private static Dictionary<int, RecoveryData> recoveryTable = new Dictionary<int, RecoveryData>();

		/// <summary>
		/// Builds the table from the players and the master data. The recovery time is hp_max over
		/// the recovery value at the player's recovery level (plus its offset). A worker tired at
		/// this point keeps the date it was given when it tired.
		/// </summary>
		public static void makeRecoveryTable()
		{
			recoveryTable.Clear();
			foreach(UsrPlayer player in UserParameter.Instance.GetPlayerAll())
			{
				MstCharacter mst = Parameter.Instance.GetCharacter(player.character_id);
				if(mst == null || mst.param_type != (int)Parameter.TemotteType.SERVENT)
				{
					continue;
				}
				MstForgeParam param = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(player.character_id, player.recovery_level);
				if(param == null)
				{
					continue;
				}
				RecoveryData data = new RecoveryData();
				data.recovery_sec = player.hp_max / (param.recovery + player.recovery_offset);
				data.is_tired = IsTired(player);
				recoveryTable[player.player_id] = data;
			}
		}

		/// <summary>
		/// Starts the clock of each worker that has tired since the last look.
		/// </summary>
		public static void Init()
		{
			if(!recoveryFlag)
			{
				return;
			}
			bool changed = false;
			foreach(UsrPlayer player in UserParameter.Instance.GetPlayerAll())
			{
				RecoveryData data;
				if(!recoveryTable.TryGetValue(player.player_id, out data))
				{
					continue;
				}
				bool tired = IsTired(player);
				if(tired && !data.is_tired)
				{
					player.temo_recovery_date_ = ServerControl.Instance.ServerTime.AddSeconds(data.recovery_sec);
					player.temo_recovery_date = player.temo_recovery_date_.ToString("G");
					changed = true;
				}
				data.is_tired = tired;
			}
			if(changed)
			{
				UserParameter.Instance.UpdateUserParameter();
			}
		}

		/// <summary>
		/// Recovers each tired worker whose recovery date has passed.
		/// </summary>
		public static void Recovery()
		{
			if(!recoveryFlag)
			{
				return;
			}
			UsrPlayer[] players = UserParameter.Instance.GetPlayerAll();
			bool changed = false;
			for(int idx = 0; idx < players.Length; idx++)
			{
				RecoveryData data;
				if(!recoveryTable.TryGetValue(players[idx].player_id, out data))
				{
					continue;
				}
				if(data.is_tired && IsPlayerRecovery(players[idx]))
				{
					RecoverPlayer(idx, data);
					changed = true;
				}
			}
			if(changed)
			{
				UserParameter.Instance.UpdateUserParameter();
			}
		}

		/// <summary>
		/// Recovers one worker now, whatever its date. A player missing from the table is left as it
		/// is (ContenaChara then rebuilds the table and asks again).
		/// </summary>
		public static void recoveryServent(int player_id)
		{
			RecoveryData data;
			if(!recoveryTable.TryGetValue(player_id, out data))
			{
				return;
			}
			int idx = Array.FindIndex(UserParameter.Instance.GetPlayerAll(), m => m.player_id == player_id);
			if(idx == -1)
			{
				return;
			}
			RecoverPlayer(idx, data);
			UserParameter.Instance.UpdateUserParameter();
		}

		/// <summary>
		/// True while the player is short of its full hp.
		/// </summary>
		public static bool isPlayerNeedRecovery(UsrPlayer usrPlayer)
		{
			return usrPlayer.hp < usrPlayer.hp_max;
		}

		/// <summary>
		/// True once the player's recovery date has come.
		/// </summary>
		public static bool IsPlayerRecovery(UsrPlayer usrPlayer)
		{
			return leftPlayerRecovery(usrPlayer) <= 0;
		}

		/// <summary>
		/// Seconds until the player's recovery date, rounded up; zero or less once it has passed.
		/// </summary>
		public static int leftPlayerRecovery(UsrPlayer usrPlayer)
		{
			return (int)Math.Ceiling((usrPlayer.temo_recovery_date_ - ServerControl.Instance.ServerTime).TotalSeconds);
		}

		/// <summary>
		/// Adds one BP for each BP_RECOVERY_TIME passed since last_bp_edit_, up to bp_max. The time
		/// left over counts toward the next BP; at the maximum the clock restarts from now.
		/// </summary>
		public static void BPRecovery()
		{
			UsrEntry usrEntry = UserParameter.Instance.GetEntry();
			if(usrEntry.bp >= usrEntry.bp_max)
			{
				return;
			}
			DateTime now = ServerControl.Instance.ServerTime;
			int add = (int)((now - usrEntry.last_bp_edit_).TotalSeconds / Define.BP_RECOVERY_TIME);
			if(add <= 0)
			{
				return;
			}
			if(usrEntry.bp + add >= usrEntry.bp_max)
			{
				usrEntry.bp = usrEntry.bp_max;
				usrEntry.last_bp_edit_ = now;
			}
			else
			{
				usrEntry.bp += add;
				usrEntry.last_bp_edit_ = usrEntry.last_bp_edit_.AddSeconds(add * Define.BP_RECOVERY_TIME);
			}
			usrEntry.last_bp_edit = usrEntry.last_bp_edit_.ToString("G");
			UserParameter.Instance.UpdateUserParameter();
		}

		/// <summary>
		/// Seconds left to the next BP; negative when BPRecovery has one to add.
		/// </summary>
		public static int getBPRecoveryTime(UsrEntry usrEntry)
		{
			return (int)Math.Ceiling((usrEntry.last_bp_edit_.AddSeconds(Define.BP_RECOVERY_TIME) - ServerControl.Instance.ServerTime).TotalSeconds);
		}

		// TemotteManager's rule: below 10% of hp_max.
		private static bool IsTired(UsrPlayer usrPlayer)
		{
			return usrPlayer.hp < usrPlayer.hp_max * 0.1f;
		}

		// Full hp and helpers, as FormationWin's recovery item gives them; flagged for the upload.
		private static void RecoverPlayer(int idx, RecoveryData data)
		{
			UsrPlayer player = UserParameter.Instance.getUsrPlayerForMain(idx);
			player.temo_count = (short)(player.temo_max_count + player.temo_offset);
			player.is_tired = false;
			UserParameter.Instance.SetPlayerRecoveryHpForMain(idx, player.hp_max);
			UserParameter.Instance.SetPlayerRecoveryAllForMain(idx, player);
			data.is_tired = false;
		}
	}
}

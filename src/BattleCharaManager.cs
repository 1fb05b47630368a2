/*
 * Keeps every live battle character (servants, enemies and the boss) in one list, builds each from
 * a prefab under the canvas transforms given to Initialize, and destroys it again on release.
 * Servants and enemies also take a slot in one of four lanes through two separate LineManagers,
 * which supply their y positions. Each Update, once the manager is past INITIALIZED, rebuilds a
 * per-lane enemy snapshot and updates every character. It then removes the dead ones and re-sorts
 * draw order by y. Last, it either pairs servants with enemies on the same lane or runs the boss
 * contact rules, depending on is_boss_battle. Lock/UnLock freeze the whole loop, and
 * ForceServentHome with IsForceGoHome drives a forced retreat.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleCharaManager
{
	/// <summary>
	/// Lifecycle of the manager. It stays NONE until Initialize sets INITIALIZED, and the first
	/// unlocked Update then moves it to EXE. Release sets FINALIZED, after which Update does
	/// nothing.
	/// </summary>
	public enum State
	{
		NONE,
		INITIALIZED,
		FINALIZED,
		EXE,
	};

	private RectTransform		boss_parent_rt;
	private RectTransform		guide_parent_rt;

	private RectTransform		chara_parent_rt;
	private RectTransform		hp_gage_parent_rt;
	/// <summary>
	/// Lane transforms. Initialize reads indices 0 to 3, so the array must hold at least four
	/// entries.
	/// </summary>
	private RectTransform[]		lines_rt;

	private RectTransform		start_line_rt;
	private RectTransform		dead_line_rt;

	private RectTransform[]		effect_rt;
	private RectTransform		attribute_rt;

	private RectTransform		wall_rt;

	private State				state;

	/// <summary>
	/// Every character of every kind. Make* methods add to it and Release* methods remove from it.
	/// Nearly all queries scan it in order and filter by runtime type, so list order decides ties.
	/// </summary>
	private List<BattleCharaBase>	chara_list;

	/// <summary>
	/// Servants and enemies get separate managers, so each side fills its own four slots per lane
	/// on the same four lanes.
	/// </summary>
	private LineManager			servent_line_manager;
	private LineManager			enemy_line_manager;

	/// <summary>
	/// Indexed by servant idx (0 to 3). ReleaseServent stores the released servant's id at its idx,
	/// and ResetDeathServent writes 0 over every slot that holds a given id.
	/// </summary>
	private int[]				death_servent_id_array;

	/// <summary>
	/// Rebuilt at the start of each EXE Update. A lane with no enemies holds null. CheckBattle and
	/// IsExistEnemyOnLine read this snapshot, not the live list.
	/// </summary>
	private BattleEnemy[][]		lines_enemy_array		= new BattleEnemy[ 4 ][];

	/// <summary>
	/// Filled by ForceServentHome in the order servants are met; IsForceGoHome polls it afterwards.
	/// </summary>
	private BattleServent[]		force_go_home_servent_array		= new BattleServent[ 4 ];

	private bool				is_boss_battle;

	/// <summary>
	/// Set by Lock and cleared by UnLock. While it is set, Update returns before doing anything,
	/// including the INITIALIZED to EXE step.
	/// </summary>
	private bool				is_exe_lock;

	/// <summary>
	/// All three are set at most once, only while is_boss_battle is false, and nothing in this
	/// class sets them back to null.
	/// </summary>
	private BattleServent		first_appear_servent;						// 最初に登場したサーヴァント. 存在しないならnull.
	private BattleServent		first_go_servent;							// 最初に出撃したサーヴァント. 存在しないならnull.
	private BattleServent		first_battle_start_servent;					// 最初に戦闘開始したサーヴァント. 存在しないならnull.

	//------------------------------------------------------------------------------------------
	public BattleCharaManager()
	{
	}

	//------------------------------------------------------------------------------------------
	public void Initialize
	(
		RectTransform	i_wall_rt,
		RectTransform	i_boss_parent_rt,
		RectTransform	i_guide_parent_rt,
		RectTransform	i_chara_parent_rt,
		RectTransform	i_hp_gage_rt,
		RectTransform[] i_lines_rt,
		RectTransform	i_st_line_rt,
		RectTransform	i_de_line_rt,
		RectTransform[]	i_effect_rt,
		RectTransform	i_attribute_rt
	)
	{
		// Must run before any Make* call or Update, because chara_list and both line managers are
		// created here. Calling it again drops the list without destroying the existing
		// GameObjects.
		boss_parent_rt		= i_boss_parent_rt;
		chara_parent_rt		= i_chara_parent_rt;
		hp_gage_parent_rt	= i_hp_gage_rt;
		lines_rt			= i_lines_rt;
		start_line_rt		= i_st_line_rt;
		dead_line_rt		= i_de_line_rt;
		effect_rt			= i_effect_rt;
		attribute_rt		= i_attribute_rt;
		guide_parent_rt		= i_guide_parent_rt;
		wall_rt				= i_wall_rt;

		chara_list	= new List<BattleCharaBase>();

		servent_line_manager = new LineManager();
		// The anchored positions of the four lanes are read once. Both managers get this same
		// array and the same 100.0f value, so moving a lane transform later has no effect on them.
		Vector2[] battle_lines = new Vector2[ 4 ] { lines_rt[ 0 ].anchoredPosition, lines_rt[ 1 ].anchoredPosition, lines_rt[ 2 ].anchoredPosition, lines_rt[ 3 ].anchoredPosition };
		servent_line_manager.Initialize( battle_lines, 100.0f );

		enemy_line_manager = new LineManager();
		enemy_line_manager.Initialize( battle_lines, 100.0f );

		// These are reassigned even though the field initializers already built them, so a
		// repeated Initialize starts with an empty snapshot and an empty forced-home list.
		lines_enemy_array				= new BattleEnemy[ 4 ][];
		force_go_home_servent_array		= new BattleServent[ 4 ];

		// Four zeroed slots. ReleaseServent indexes this by servant idx, so a servant idx outside
		// 0 to 3 throws there.
		death_servent_id_array = new int[ 4 ];

		is_boss_battle = false;

		state = State.INITIALIZED;
	}

	//------------------------------------------------------------------------------------------
	public void Release()
	{
		// Bosses go first, then enemies, then servants. Each step destroys the GameObjects and
		// empties that kind from chara_list.
		ReleaseAllBoss();
		ReleaseAllEnemy();
		ReleaseAllServent();

		state = State.FINALIZED;
	}

	//------------------------------------------------------------------------------------------
	public void Update()
	{
		if ( is_exe_lock == true )
		{
			return;
		}

		if ( state == State.NONE )
		{
			return;
		}

		if ( state == State.FINALIZED )
		{
			return;
		}

		switch ( state )
		{
		case State.INITIALIZED:
			{
				// This frame only switches state; the simulation begins on the next Update.
				state = State.EXE;
			}
			break;

		case State.EXE:
			{
				// ラインに存在しているエネミーリスト取得.
				for ( int ii = 0; ii < lines_enemy_array.Length; ii++ )
				{
					// Snapshot for this frame. Entries are null or non-empty, never zero-length,
					// because GetEnemyFromLine returns null for an empty lane.
					lines_enemy_array[ ii ] = GetEnemyFromLine( ii );
				}

				foreach ( var bs in chara_list )
				{
					if ( bs == null )
					{
						continue;
					}

					bs.Update();

					// Tracking of the first servants and the wall return only happen in normal
					// battles; a boss battle skips this block entirely.
					if ( is_boss_battle == false )
					{
						if ( bs is BattleServent )
						{
							BattleServent bs_servent = ( BattleServent )bs;

							if ( first_appear_servent == null )
							{
								if ( bs_servent.IsAppear() == true )
								{
									first_appear_servent = bs_servent;
								}
							}
							if ( first_go_servent == null )
							{
								// Uses the dead line's x, not its position on the lane. For
								// example, with the dead line at x = -200, a servant at x = -150
								// meets the test and is recorded.
								if ( dead_line_rt.anchoredPosition.x <= bs_servent.GetPos().x )	//このラインを通過したら、出撃したと判定.
								{
									first_go_servent = bs_servent;
								}
							}

							// 帰還判定.
							if ( CheckHitServentToWall( bs_servent ) == true )
							{
								if ( bs_servent.GetState() == BattleCharaBase.State.GO )
								{
									bs_servent.Home();
								}
							}
						}
					}

					// バトル終了 -> 出撃
					if ( bs.GetState() == BattleCharaBase.State.BATTLE_END )
					{
						bs.Go();
					}
				}

				// 死亡キャラがいるか
				int cnt;
				// Releasing a character removes it from chara_list, which would break the foreach
				// enumerator. So each pass removes at most one DEATH character, then breaks and
				// rescans from the start. Three dead characters take four passes; the last pass
				// finds none and ends the loop.
				do
				{
					cnt = 0;
					foreach ( var bs in chara_list )
					{
						if ( bs.GetState() != BattleCharaBase.State.DEATH )
						{
							continue;
						}
						if ( bs is BattleServent )
						{
							ReleaseServent( bs );
						}
						else if ( bs is BattleEnemy )
						{
							BattleEnemy be = ( BattleEnemy )bs;

							DataBase.MstEnemy mst_enemy = be.GetMasterEnemy();
							// The int overload of Random.Range excludes the max, so the result is
							// 0 to 99. A drop_rate of 30 drops on 30 of the 100 values, 0 never
							// drops, and 100 or more always drops.
							int percentage_result = UnityEngine.Random.Range( 0, 100 );

							if (percentage_result < mst_enemy.drop_rate) {
								ChestManager.Instance.MakeChest( be.GetWaveNo(), (mst_enemy.chest_type+1),mst_enemy.bonus_id, be.GetIdx(), be.GetPos() );
							}

							ReleaseEnemy( bs );
						}
						else if ( bs is BattleBoss )
						{
							// A dead boss removes every boss in the list, not only the one that
							// died.
							ReleaseAllBoss();
						}

						cnt++;
						break;
					}
				} while ( cnt > 0 );

				// Runs after the removals, so only surviving characters get sibling indices.
				YSort();

				// In normal mode enemies are clamped to the wall before servants are pushed back
				// from enemies. Servants therefore settle against enemy positions that are already
				// limited.
				if ( is_boss_battle == false )
				{
					CheckBattle();

					RestoreEnemyPosX();		// ラインの最大前進値.
					RestoreServentPosX();	// ラインの最大前進値.
				}
				else
				{
					CheckBossBattle();
				}
			}
			break;

		default:
			break;
		}

		// サーヴァントの重複配属チェック
		if ( SceneDefence.IsDebug() == true )
		{
			int[] cnt = new int[ 4 ];
			for ( int ii = 0; ii < 4; ii++ )
			{
				for ( int jj = 0; jj < 4; jj++ )
				{
					int id = servent_line_manager.GetLinesNo( ii, jj );
					if ( id == 6 )
					{
						cnt[ 0 ]++;
					}
					else if ( id == 7 )
					{
						cnt[ 1 ]++;
					}
					else if ( id == 8 )
					{
						cnt[ 2 ]++;
					}
					else if ( id == 9 )
					{
						cnt[ 3 ]++;
					}
				}
			}
			for ( int ii = 0; ii < 4; ii++ )
			{
				if ( cnt[ ii ] > 1 )
				{
					UnityEngine.Debug.Log( "error\n" );
				}
			}
		}
	}

	//------------------------------------------------------------------------------------------
	public State GetState()
	{
		return state;
	}

	//------------------------------------------------------------------------------------------
	// デッドラインを超えたキャラを取得
	public BattleCharaBase GetOverLineEnemy( float dead_line_x )
	{
		// Returns the first match in list order, not the one furthest past the line. Servants
		// never match. An enemy matches once its x is at or left of the line. A boss matches only
		// in BEFORE_ATTACK, measured 340 left of its x: a boss at 500 with the line at 200 gives
		// 160, so it matches.
		foreach ( var bs in chara_list )
		{
			if ( bs != null )
			{
				if ( bs is BattleEnemy )
				{
					Vector2 bs_pos	= bs.GetPos();
					if ( bs_pos.x <= dead_line_x )
					{
						return bs;
					}
				}
				else if ( bs is BattleBoss )
				{
					if ( bs.GetState() == BattleCharaBase.State.BEFORE_ATTACK )
					{
						if ( bs.GetPos().x - 340.0f <= dead_line_x )
						{
							return bs;
						}
					}
				}
			}
		}
		return null;
	}

	//------------------------------------------------------------------------------------------
	public BattleServent FindServent( int id )
	{
		// First servant whose GetId equals id, or null when there is none. FindServentFromIdx
		// below does the same with GetIdx.
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleServent && bs.GetId() == id )
			{
				return ( BattleServent )bs;
			}
		}

		return null;
	}

	//------------------------------------------------------------------------------------------
	public BattleServent FindServentFromIdx( int idx )
	{
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleServent && bs.GetIdx() == idx )
			{
				return ( BattleServent )bs;
			}
		}

		return null;
	}

	//------------------------------------------------------------------------------------------
	public bool IsServentInitialized( int id )
	{
		// A missing servant and an uninitialized one both give false, so callers cannot tell them
		// apart.
		BattleServent bs = FindServent( id );
		if ( bs != null )
		{
			return bs.IsInitialized();
		}
		return false;
	}

	//------------------------------------------------------------------------------------------
	public bool IsServentInitializedFromIdx( int idx )
	{
		BattleServent bs = FindServentFromIdx( idx );
		if ( bs != null )
		{
			return bs.IsInitialized();
		}
		return false;
	}

	//------------------------------------------------------------------------------------------
	public bool IsAllServentInitialized()
	{
		// Returns true when there are no servants at all.
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleServent )
			{
				if ( bs.IsInitialized() == false )
				{
					return false;
				}
			}
		}

		return true;
	}

	//------------------------------------------------------------------------------------------
	public BattleServent MakeServent( DataBase.UsrPlayer i_usr_player, int idx, int attribute, int line_idx )
	{
		BattleServent bs = null;

		// Ordering table passed to GetInnerLinePosY. ReInitServent, ServentLineChange and
		// MakeEnemy pass the same table, so slot positions agree everywhere.
		int[]	ylines			= new int[ 4 ] { 2, 1, 0, 3 };

		Vector2 pos;

		// Only lanes 0 to 3 are accepted; any other value returns null before a slot is taken.
		if ( line_idx < 0 || 3 < line_idx )
		{
			return null;
		}

		// サーヴァントラインの管理に登録.
		int m_idx = servent_line_manager.Set( line_idx, i_usr_player.character_id );
		if ( m_idx == -1 )
		{
			return null;
		}

		// The prefab is loaded from Resources on every call. SetParent with false keeps the
		// prefab's local layout instead of its world position.
		GameObject obj		= UnityEngine.Object.Instantiate( Resources.Load( "Prefab/Temotte" ) as GameObject ) as GameObject;
		obj.name = string.Format( "servent_{0:0000}", i_usr_player.character_id );

		RectTransform rt = obj.GetComponent<RectTransform>();
		rt.SetParent( chara_parent_rt, false );

		bs = new BattleServent();

		// New servants start at the start line's x, with y taken from their slot.
		pos.x = start_line_rt.anchoredPosition.x;
		pos.y = servent_line_manager.GetInnerLinePosY( line_idx, m_idx, 4, ylines );
		bs.Init( rt, hp_gage_parent_rt, guide_parent_rt, effect_rt, attribute_rt, i_usr_player, idx, attribute, line_idx, m_idx, pos );
		// Starts hidden until Appear. ResetDeathServent then clears any death record for this id,
		// so a recreated servant is no longer reported as dead.
		bs.Visible( false );
		ResetDeathServent( bs.GetId() );

		chara_list.Add( bs );

		return bs;
	}

	//------------------------------------------------------------------------------------------
	public void ReleaseServent( BattleCharaBase del_bs )
	{
		if ( del_bs == null )
		{
			return;
		}

		// The death record is written before the lane slot is freed. ResetServent and
		// ReleaseAllServent also go through here, so they mark servants as dead too.
		death_servent_id_array[ del_bs.GetIdx() ] = del_bs.GetId();

		servent_line_manager.Del( del_bs.GetLineIdx(), del_bs.GetId() );

		UnityEngine.Object.Destroy( del_bs.GetGameObject() );

		del_bs.Release();
		chara_list.Remove( del_bs );
	}

	//------------------------------------------------------------------------------------------
	public void ReleaseServent( int id )
	{
		// A null result from FindServent is fine, because ReleaseServent returns at once on null.
		ReleaseServent( FindServent( id ) );
	}

	//------------------------------------------------------------------------------------------
	public void ReleaseServentFromIdx( int idx )
	{
		ReleaseServent( FindServentFromIdx( idx ) );
	}

	//------------------------------------------------------------------------------------------
	public void ReleaseAllServent()
	{
		int cnt;
		do
		{
			// Same break-and-rescan pattern as the death loop in Update: one release per pass,
			// repeated until no servant is left.
			cnt = 0;
			foreach ( var bs in chara_list )
			{
				if ( bs != null && bs is BattleServent )
				{
					ReleaseServent( bs.GetId() );
					cnt++;
					break;
				}
			}
		} while ( cnt > 0 );
	}

	//------------------------------------------------------------------------------------------
	public void ReInitServent( int idx )
	{
		BattleServent bs = FindServentFromIdx( idx );
		// Same slot ordering table as in MakeServent.
		int[] ylines		= new int[ 4 ] { 2, 1, 0, 3 };
		if ( bs != null )
		{
			// The removal frees the current line; ReInitServent then puts the line back to
			// idx for the Set below.
			servent_line_manager.Del( bs.GetLineIdx(), bs.GetId() );
			bs.ReInitServent();

			int m_idx = servent_line_manager.Set( bs.GetLineIdx(), bs.GetId() );

			Vector2 pos;
			// Puts the servant back at the start line, with its y recomputed from the slot it has
			// just been given.
			pos.x = start_line_rt.anchoredPosition.x;
			pos.y = servent_line_manager.GetInnerLinePosY( bs.GetLineIdx(), m_idx, 4, ylines );
			bs.SetPos( pos );
		}
	}

	//------------------------------------------------------------------------------------------
	// 死亡キャラの取得
	public int[] GetDeathServentIdArray()
	{
		// Returns the internal array itself, so callers see later changes and any writes they make
		// go straight into it.
		return death_servent_id_array;
	}

	//------------------------------------------------------------------------------------------
	// 死亡リストから削除
	public void ResetDeathServent( int id )
	{
		// Every slot holding id is cleared, so duplicate entries are all removed.
		for ( int ii = 0; ii < death_servent_id_array.Length; ii++ )
		{
			if ( death_servent_id_array[ ii ] == id )
			{
				death_servent_id_array[ ii ] = 0;
			}
		}
	}

	//------------------------------------------------------------------------------------------
	public void ServentAppear( int idx )
	{
		BattleServent bs = FindServentFromIdx( idx );
		if ( bs != null )
		{
			bs.Appear();
		}
	}

	//------------------------------------------------------------------------------------------
	public void ServentGo( int idx )
	{
		BattleServent bs = FindServentFromIdx( idx );
		if ( bs != null )
		{
			bs.Go();
		}
	}

	//------------------------------------------------------------------------------------------
	public void ServentHome( int idx )
	{
		BattleServent bs = FindServentFromIdx( idx );
		if ( bs != null )
		{
			bs.Home();
		}
	}

	//------------------------------------------------------------------------------------------
	public void ForceServentHome()
	{
		// A new array on each call, so leftovers from an earlier forced retreat are dropped.
		force_go_home_servent_array = new BattleServent[ 4 ];

		int cnt = 0;
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleServent )
			{
				BattleServent servent = ( BattleServent )bs;
				if ( servent == null )
				{
					continue;
				}

				// Reads the live list rather than the per-frame snapshot, so enemies added since
				// the last Update are counted.
				BattleEnemy[] enemy_list = GetEnemyFromLine( servent.GetLineIdx() );
				if ( enemy_list == null )
				{
					force_go_home_servent_array[ cnt ] = servent;
					servent.ForceHome();
					cnt++;
				}
				else
				{
					// flag stays true only if every enemy on the lane is already DEATH or DIE. Any
					// other enemy is frozen, and the servant is frozen with it and left out of the
					// list with a null entry.
					bool	flag = true;
					for ( int ii = 0; ii < enemy_list.Length; ii++ )
					{
						BattleEnemy enemy = enemy_list[ ii ];
						if ( enemy == null )
						{
							continue;
						}

						if ( enemy.GetState() != BattleCharaBase.State.DEATH && enemy.GetState() != BattleCharaBase.State.DIE )
						{
							enemy.Lock();
							enemy.AnimationStop();

							flag = false;
						}
					}
					if ( flag == true )
					{
						force_go_home_servent_array[ cnt ] = servent;
						servent.ForceHome();
					}
					else
					{
						force_go_home_servent_array[ cnt ] = null;
						servent.Lock();
						servent.AnimationStop();
					}
					// cnt moves on for each servant either way, so array slots follow the order
					// servants appear in chara_list.
					cnt++;
				}
			}
		}
	}

	//------------------------------------------------------------------------------------------
	// 強制帰還をしたサーヴァントが帰還完了したか判定.
	public bool IsForceGoHome()
	{
		// Null entries (frozen servants or unused slots) and dead servants are skipped. The result
		// is true once every remaining listed servant is back in WAIT, and also when none are
		// listed.
		if ( force_go_home_servent_array == null )
		{
			return true;
		}
		for ( int ii = 0; ii < force_go_home_servent_array.Length; ii++ )
		{
			if ( force_go_home_servent_array[ ii ] == null )
			{
				continue;
			}
			if ( force_go_home_servent_array[ ii ].GetState() == BattleCharaBase.State.DEATH )
			{
				continue;
			}
			if ( force_go_home_servent_array[ ii ].GetState() != BattleCharaBase.State.WAIT )
			{
				return false;
			}
		}

		return true;
	}

	//------------------------------------------------------------------------------------------
	// バトルの再開
	public void ReStartBattleChara()
	{
		// Unlocks and restarts the animation of every character, undoing the freezes made by
		// ForceServentHome. is_exe_lock is not touched.
		foreach ( var bs in chara_list )
		{
			if ( bs == null )
			{
				continue;
			}

			bs.UnLock();
			bs.AnimationStart();
		}
	}

	//------------------------------------------------------------------------------------------
	// サーヴァントを指定ラインに移動可能であれば移動する
	public void ServentLineChange( int idx, int new_line_idx )
	{
		int m_idx				= 0;
		int[] ylines			= new int[ 4 ] { 2, 1, 0, 3 };

		if ( new_line_idx < 0 || 3 < new_line_idx )
		{
			return;
		}

		BattleServent bs = FindServentFromIdx( idx );
		if ( bs != null )
		{
			// Only a servant in WAIT or APPEAR can change lane; in any other state the call does
			// nothing.
			if ( bs.GetState() == BattleCharaBase.State.WAIT || bs.GetState() == BattleCharaBase.State.APPEAR )
			{
				servent_line_manager.Del( bs.GetLineIdx(), bs.GetId() );

				m_idx = servent_line_manager.Set( new_line_idx, bs.GetId() );

				bs.LineChange( new_line_idx, m_idx, servent_line_manager.GetInnerLinePosY( new_line_idx, m_idx, 4, ylines ) );
			}
		}

		if ( SceneDefence.IsDebug() == true )
		{
			// The debug text is rebuilt after every call, even when no move took place.
			SceneDefence.debug_text.text = string.Empty;
			for ( int ii = 0; ii < 4; ii++ )
			{
				SceneDefence.debug_text.text += string.Format( "line{0} : [ {1}, {2}, {3}, {4} ]", ii + 1, servent_line_manager.GetLinesNo( ii, 0 ), servent_line_manager.GetLinesNo( ii, 1 ), servent_line_manager.GetLinesNo( ii, 2 ), servent_line_manager.GetLinesNo( ii, 3 ) );
				SceneDefence.debug_text.text +=  "\n";
			}
		}
	}

	//------------------------------------------------------------------------------------------
	public BattleServent GetLastXServent()
	{
		// Returns the servant with the largest x. On equal x the earlier one in the list is kept.
		// Returns null when there are no servants.
		BattleServent last_x_servent = null;
		foreach ( var bs in chara_list )
		{
			if ( bs == null )
			{
				continue;
			}
			if ( bs is BattleServent == false )
			{
				continue;
			}
			BattleServent servent = ( BattleServent )bs;

			if ( last_x_servent == null )
			{
				last_x_servent = servent;
			}
			else if ( last_x_servent.GetPos().x < servent.GetPos().x )
			{
				last_x_servent = servent;
			}
		}

		return last_x_servent;
	}

	//------------------------------------------------------------------------------------------
	public Vector2[] GetServentPosArray()
	{
		// Indexed by servant idx. A missing servant leaves the default value: a zero vector here,
		// false and 0 in the two methods below.
		Vector2[] pos_array	= new Vector2[ 4 ];
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleServent )
			{
				pos_array[ bs.GetIdx() ] = bs.GetPos();
			}
		}

		return pos_array;
	}

	//------------------------------------------------------------------------------------------
	public bool[] GetServentVisibleArray()
	{
		bool[]	visible_array	= new bool[ 4 ];
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleServent )
			{
				visible_array[ bs.GetIdx() ] = bs.IsVisible();
			}
		}

		return visible_array;
	}

	//------------------------------------------------------------------------------------------
	public float[] GetServentScaleXArray()
	{
		float[]	scalex_array	= new float[ 4 ];
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleServent )
			{
				scalex_array[ bs.GetIdx() ] = bs.GetScaleX();
			}
		}

		return scalex_array;
	}

	//------------------------------------------------------------------------------------------
	// 全てのサーヴァントが指定のステートになっているか確認.
	// 1つでも指定された以外のステートなら、falseを返す.
	public bool CheckAllServentState( BattleCharaBase.State state )
	{
		// Returns true when there are no servants.
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleServent && bs.GetState() != state )
			{
				return false;
			}
		}

		return true;
	}

	//------------------------------------------------------------------------------------------
	public BattleServent GetFirstAppearServent()
	{
		return first_appear_servent;
	}

	//------------------------------------------------------------------------------------------
	public BattleServent GetFirstGoServent()
	{
		return first_go_servent;
	}

	//------------------------------------------------------------------------------------------
	public BattleServent GetFirstBattleStartServent()
	{
		return first_battle_start_servent;
	}

	//------------------------------------------------------------------------------------------
	public int GetEnemyNum() {

		int enemy_num = 0;
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleEnemy )
			{
				enemy_num += 1;
			}
		}

		return ( enemy_num );
	}

	//------------------------------------------------------------------------------------------
	public BattleEnemy[]	GetEnemyFromLine( int line_idx )
	{
		// Two passes: the first counts the lane's enemies, the second fills an array of exactly
		// that size in list order. An empty lane gives null, not an empty array.
		BattleEnemy[] result		= null;
		int				enemy_num	= 0;

		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleEnemy && bs.GetLineIdx() == line_idx )
			{
				enemy_num++;
			}
		}

		if ( enemy_num <= 0 )
		{
			return null;
		}

		result		= new BattleEnemy[ enemy_num ];
		enemy_num	= 0;
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleEnemy && bs.GetLineIdx() == line_idx )
			{
				result[ enemy_num ] = ( BattleEnemy )bs;
				enemy_num++;
			}
		}

		return result;
	}

	//------------------------------------------------------------------------------------------
	public BattleEnemy FindEnemy( int id )
	{
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleEnemy && bs.GetId() == id )
			{
				return ( BattleEnemy )bs;
			}
		}

		return null;
	}

	//------------------------------------------------------------------------------------------
	public BattleEnemy FindEnemyFromIdx( int idx )
	{
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleEnemy && bs.GetIdx() == idx )
			{
				return ( BattleEnemy )bs;
			}
		}

		return null;
	}

	//------------------------------------------------------------------------------------------
	// 最も画面手前にいるエネミー
	public BattleEnemy FindFastMoveEnemy()
	{
		// Returns the enemy with the smallest x. On equal x the first one in list order is kept.
		BattleEnemy fast_move_enemy = null;
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleEnemy )
			{
				if ( fast_move_enemy == null )
				{
					fast_move_enemy = ( BattleEnemy )bs;
				}
				else
				{
					if ( fast_move_enemy.GetPos().x > bs.GetPos().x )
					{
						fast_move_enemy = ( BattleEnemy )bs;
					}
				}
			}
		}

		return fast_move_enemy;
	}

	//------------------------------------------------------------------------------------------
	public bool IsEnemyInitialized( int id )
	{
		BattleEnemy be = FindEnemy( id );
		if ( be != null )
		{
			return be.IsInitialized();
		}
		return false;
	}

	//------------------------------------------------------------------------------------------
	public bool IsEnemyInitializedFromIdx( int idx )
	{
		BattleEnemy be = FindEnemyFromIdx( idx );
		if ( be != null )
		{
			return be.IsInitialized();
		}
		return false;
	}

	//------------------------------------------------------------------------------------------
	public bool IsAllEnemyInitialized()
	{
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleEnemy )
			{
				if ( bs.IsInitialized() == false )
				{
					return false;
				}
			}
		}

		return true;
	}

	//------------------------------------------------------------------------------------------
	public BattleEnemy MakeEnemy( DataBase.MstEnemy mst_enemy, int wave_no, int idx, int line_idx, Vector2 i_def_pos )
	{
		BattleEnemy	be = null;

		// Same slot ordering table as for servants, but used with the enemy line manager.
		int[]	ylines	= new int[ 4 ] { 2, 1, 0, 3 };

		Vector2	pos;

		if ( line_idx < 0 || 3 < line_idx )
		{
			return null;
		}

		// エネミーラインの管理に登録
		int m_idx = enemy_line_manager.Set( line_idx, mst_enemy.enemy_id );
		if ( m_idx == -1 )
		{
			return null;
		}

		GameObject obj	= UnityEngine.Object.Instantiate( Resources.Load( "Prefab/Enemy" ) as GameObject ) as GameObject;
		obj.name = string.Format( "enemy_{0:0000}_a{1:0}_idx{2:000}", mst_enemy.enemy_id, mst_enemy.attribute, idx );

		RectTransform rt = obj.GetComponent<RectTransform>();
		rt.SetParent( chara_parent_rt, false );

		be = new BattleEnemy();

		// The caller's x is kept and only y is replaced by the slot's position. Unlike servants,
		// enemies are not hidden and no death record is kept.
		pos = i_def_pos;
		pos.y = enemy_line_manager.GetInnerLinePosY( line_idx, m_idx, 4, ylines );
		be.Init( rt, hp_gage_parent_rt, effect_rt, attribute_rt, mst_enemy, wave_no, idx, line_idx, m_idx, pos );

		chara_list.Add( be );

		return be;
	}

	//------------------------------------------------------------------------------------------
	private void ReleaseEnemy( BattleCharaBase del_enemy )
	{
		if ( del_enemy == null )
		{
			return;
		}

		// Only the death loop in Update and ReleaseAllEnemy call this; outside callers remove
		// enemies through ReleaseAllEnemy.
		enemy_line_manager.Del( del_enemy.GetLineIdx(), del_enemy.GetId() );

		UnityEngine.Object.Destroy( del_enemy.GetGameObject() );

		del_enemy.Release();
		chara_list.Remove( del_enemy );
	}

	//------------------------------------------------------------------------------------------
	public void ReleaseAllEnemy()
	{
		int cnt;
		do
		{
			cnt = 0;
			foreach ( var bs in chara_list )
			{
				if ( bs != null && bs is BattleEnemy )
				{
					ReleaseEnemy( bs );
					cnt++;
					break;
				}
			}
		} while ( cnt > 0 );
	}

	//------------------------------------------------------------------------------------------
	public void EnemyAppear( int idx )
	{
		BattleEnemy bs = FindEnemyFromIdx( idx );
		if ( bs != null )
		{
			bs.Appear();
		}
	}

	//------------------------------------------------------------------------------------------
	public void EnemyWaveAppear( int wave_no )
	{
		// Calls Appear on every enemy of the wave, whatever its lane.
		foreach ( var bs in chara_list )
		{
			if ( bs == null )
			{
				continue;
			}
			if ( bs is BattleEnemy == false )
			{
				continue;
			}
			BattleEnemy be = ( BattleEnemy )bs;

			if ( be.GetWaveNo() == wave_no )
			{
				be.Appear();
			}
		}
	}

	//------------------------------------------------------------------------------------------
	public BattleEnemy[] GetExistsEnemyArray()
	{
		int			cnt;
		BattleEnemy[]	e_bs;

		// Same count-then-fill pattern as GetEnemyFromLine, across all lanes; returns null when
		// there are no enemies.
		cnt = 0;
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleEnemy )
			{
				cnt++;
			}
		}

		if ( cnt <= 0 )
		{
			return null;
		}

		e_bs = new BattleEnemy[ cnt ];

		cnt = 0;
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleEnemy )
			{
				e_bs[ cnt ] = ( BattleEnemy )bs;
				cnt++;
			}
		}

		return e_bs;
	}

	//------------------------------------------------------------------------------------------
	public bool CheckHitEnemyToWall( int idx )
	{
		BattleEnemy bs = FindEnemyFromIdx( idx );
		if ( bs == null )
		{
			return false;
		}

		if ( wall_rt == null )
		{
			return false;
		}

		// The left edge is anchoredPosition.x minus half the width. For a wall at 600 with width
		// 100, the edge is 550, so an enemy at x 560 counts as a hit.
		if ( wall_rt.anchoredPosition.x - wall_rt.sizeDelta.x / 2 <= bs.GetPos().x )
		{
			return true;
		}
		return false;
	}

	//------------------------------------------------------------------------------------------
	public BattleBoss FindBoss( int id )
	{
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleBoss && bs.GetId() == id )
			{
				return ( BattleBoss )bs;
			}
		}

		return null;
	}

	//------------------------------------------------------------------------------------------
	public BattleBoss FindBossFromIdx( int idx )
	{
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleBoss && bs.GetIdx() == idx )
			{
				return ( BattleBoss )bs;
			}
		}

		return null;
	}

	//------------------------------------------------------------------------------------------
	public BattleBoss MakeBoss( DataBase.MstBoss mst_boss, Vector2 i_def_pos, RectTransform[] lines_list_rt,RectTransform treasure_rt, Transform root_obj )
	{
		BattleBoss bs = null;

		// Bosses take no lane slot. They are parented under their own transform, and their lanes
		// and treasure are set up after Init.
		GameObject e_obj	= UnityEngine.Object.Instantiate( Resources.Load( "Prefab/Boss" ) as GameObject ) as GameObject;
		e_obj.name = string.Format( "boss_{0:0000}_a{1:0}", mst_boss.boss_id, mst_boss.attribute );

		RectTransform e_rt = e_obj.GetComponent<RectTransform>();
		e_rt.SetParent( boss_parent_rt, false );

		bs = new BattleBoss();
		bs.Init( e_rt, hp_gage_parent_rt, effect_rt, attribute_rt, mst_boss, i_def_pos, root_obj );
		bs.LineSet( lines_list_rt );
		bs.TreasureInit( treasure_rt );

		chara_list.Add( bs );

		return bs;
	}

	//------------------------------------------------------------------------------------------
	public void ReleaseBoss( BattleBoss del_boss )
	{
		foreach ( var bs in chara_list )
		{
			// Acts only if del_boss is still in the list, and breaks right after Remove so the
			// enumerator is not moved on after the change.
			if ( bs != null && bs is BattleBoss && bs == del_boss )
			{
				UnityEngine.Object.Destroy( del_boss.GetGameObject() );

				del_boss.Release();
				chara_list.Remove( del_boss );
				break;
			}
		}
	}

	//------------------------------------------------------------------------------------------
	public void ReleaseAllBoss()
	{
		int cnt;
		do
		{
			// One boss per pass, rescanning until none is left.
			cnt = 0;
			foreach ( var bs in chara_list )
			{
				if ( bs != null && bs is BattleBoss )
				{
					ReleaseBoss( ( BattleBoss )bs );
					cnt++;
					break;
				}
			}
		} while ( cnt > 0 );
	}

	//------------------------------------------------------------------------------------------
	public bool IsAllBossInitialized()
	{
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs is BattleBoss )
			{
				if ( bs.IsInitialized() == false )
				{
					return false;
				}
			}
		}

		return true;
	}

	//------------------------------------------------------------------------------------------
	public void BossAppear()
	{
		// Only the boss with idx 0 is shown. CheckBossBattle also looks only at idx 0.
		BattleBoss bs = FindBossFromIdx( 0 );
		if ( bs != null )
		{
			bs.Appear();
		}
	}

	//------------------------------------------------------------------------------------------
	public bool CheckHitServentToWall( BattleServent bs )
	{
		if ( bs == null )
		{
			return false;
		}

		if ( wall_rt == null )
		{
			return false;
		}

		// Same left-edge test as CheckHitEnemyToWall; Update uses it to send servants home.
		if ( wall_rt.anchoredPosition.x - wall_rt.sizeDelta.x / 2 <= bs.GetPos().x )
		{
			return true;
		}
		return false;
	}

	//------------------------------------------------------------------------------------------
	public void RestoreServentPosX()
	{
		// Does nothing when there are no enemies at all.
		BattleEnemy[] enemy_list = GetExistsEnemyArray();
		if ( enemy_list == null )
		{
			return;
		}

		foreach ( var bs in chara_list )
		{
			if ( bs == null )
			{
				continue;
			}

			if ( bs is BattleServent == false )
			{
				continue;
			}

			for ( int ii = 0; ii < enemy_list.Length; ii++ )
			{
				if ( bs.GetLineIdx() == enemy_list[ ii ].GetLineIdx() )
				{
					// The servant's front (x + 32) is compared with the enemy's back (x - 64).
					// With an enemy at 300, a servant at 210 gives 242 > 236, so it is moved to
					// 300 - 96 = 204 and keeps its own y. Every enemy on the lane is checked in
					// turn, so a later one can move the servant again.
					if ( bs.GetPos().x + 32.0f > enemy_list[ ii ].GetPos().x - 64.0f )
					{
						Vector2 pos = enemy_list[ ii ].GetPos();
						pos.x += -96.0f;
						pos.y = bs.GetPos().y;
						bs.SetPos( pos );
					}
				}
			}
		}
	}

	//------------------------------------------------------------------------------------------
	public void RestoreEnemyPosX()
	{
		BattleEnemy[] enemy_list = GetExistsEnemyArray();
		if ( enemy_list == null )
		{
			return;
		}

		foreach ( BattleEnemy enemy_b in enemy_list )
		{
			if ( CheckHitEnemyToWall( enemy_b.GetIdx() ) )
			{
				Vector2 pos = enemy_b.GetPos();
				pos.x = wall_rt.anchoredPosition.x - wall_rt.sizeDelta.x / 2;
				enemy_b.SetPos( pos );
			}
		}
	}

	//------------------------------------------------------------------------------------------
	private void YSort()
	{
		// Copies the list, then compares each position with every later one and swaps whenever the
		// later one has a larger y, which gives descending y. Sibling indices are then assigned in
		// that order. For y values 100, -50 and 20, the order becomes 100, 20, -50 with indices 0,
		// 1, 2, so lower characters come later and are drawn in front.
		BattleCharaBase[]	bs_a = new BattleCharaBase[ chara_list.Count ];
		BattleCharaBase		bs_w;

		Vector2 pos_a;
		Vector2 pos_b;

		int cnt = 0;
		foreach ( var bs in chara_list )
		{
			bs_a[ cnt ] = bs;

			cnt++;
		}

		//bubble sort
		cnt = 0;
		for ( ; cnt < bs_a.Length - 1; cnt++ )
		{
			for ( var p = cnt + 1; p < bs_a.Length; p++ )
			{
				pos_a = bs_a[ cnt ].GetPos();
				pos_b = bs_a[ p ].GetPos();

				if ( pos_a.y < pos_b.y )
				{
					bs_w			= bs_a[ cnt ];
					bs_a[ cnt ]		= bs_a[ p ];
					bs_a[ p ]		= bs_w;
				}
			}
		}

		cnt = 0;
		for ( ; cnt < bs_a.Length; cnt++ )
		{
			bs_a[ cnt ].SetSiblingIndex( cnt );
		}
	}

	//------------------------------------------------------------------------------------------
	public TapObject GetTapObject( Vector2 world_point )
	{
		// Among all characters hit at the point, keeps the one with the highest sibling index, so
		// after YSort it is the one drawn on top. Characters are returned as TapObject, so
		// BattleCharaBase is assignable to it.
		GameObject	tmp_go	= null;
		TapObject	tapObj	= null;
		foreach ( var bs in chara_list )
		{
			if ( bs != null && bs.IsHit( world_point ) == true )
			{
				if ( tmp_go == null )
				{
					tmp_go	= bs.GetGameObject();
					tapObj	= bs;
				}
				else
				{
					if ( tmp_go.transform.GetSiblingIndex() < bs.GetGameObject().transform.GetSiblingIndex() )
					{
						tmp_go	= bs.GetGameObject();
						tapObj	= bs;
					}
				}
			}
		}
		return tapObj;
	}

	//------------------------------------------------------------------------------------------
	//ラインが同じか、衝突判定
	private bool CheckBattleContact( BattleServent bs, BattleEnemy be )
	{
		if ( bs.GetLineIdx() != be.GetLineIdx() )
		{
			return false;
		}

		// Contact means the gap is under 96. A servant at 100 and an enemy at 190 give 132 > 126,
		// so they are in contact. This matches the 96 spacing used by RestoreServentPosX.
		if ( bs.GetPos().x + 32.0f > be.GetPos().x - 64.0f )
		{
			return true;
		}
		return false;
	}

	//------------------------------------------------------------------------------------------
	//ボスの当たり判定
	private bool CheckBossBattleContact( BattleServent bs, BattleBoss bb )
	{
		// Contact means the servant is within 288 of the boss's x.
		if ( bs.GetPos().x + 32.0f > bb.GetPos().x - 256.0f )
		{
			return true;
		}

		return false;
	}

	//------------------------------------------------------------------------------------------
	//ボスのバリア判定
	//サーヴァントが来たら止まる.
	private bool CheckBossBarrierBattleContact( BattleServent bs, BattleBoss bb )
	{
		// Within 373.5, wider than the 288 contact range, so a servant reaches the barrier before
		// it can touch the boss.
		if ( bs.GetPos().x + 32.0f > bb.GetPos().x - 341.5f )
		{
			return true;
		}

		return false;
	}

	//------------------------------------------------------------------------------------------
	private void CheckBattle()
	{
		BattleEnemy[] enemy_array;

		// Only visible servants in GO with no target start fights. Enemies in the same loop pass
		// these checks but are never paired from their own side.
		foreach ( var bs in chara_list )
		{
			if ( bs == null )
			{
				continue;
			}

			if ( bs.IsVisible() == false )
			{
				continue;
			}

			if ( bs.GetBattleTarget() != null )
			{
				continue;
			}

			if ( bs.GetState() != BattleCharaBase.State.GO )
			{
				continue;
			}

			if ( bs is BattleServent )
			{
				BattleServent servent_bs = ( BattleServent )bs;

				enemy_array = lines_enemy_array[ servent_bs.GetLineIdx() ];
				if ( enemy_array == null )
				{
					continue;
				}

				// Scans the snapshot for an enemy on the servant's lane that is in GO and has no
				// target. The first one in contact is paired with the servant both ways, and the
				// break means a servant pairs with at most one enemy per frame.
				for ( int jj = 0; jj < enemy_array.Length; jj++ )
				{
					if ( enemy_array[ jj ] == null )
					{
						continue;
					}

					if ( enemy_array[ jj ].GetState() != BattleCharaBase.State.GO )
					{
						continue;
					}
					if ( enemy_array[ jj ].GetBattleTarget() != null )
					{
						continue;
					}

					if ( CheckBattleContact( servent_bs, enemy_array[ jj ] ) == true )
					{
						servent_bs.BattleStart( enemy_array[ jj ] );
						enemy_array[ jj ].BattleStart( servent_bs );

						if ( first_battle_start_servent == null )
						{
							first_battle_start_servent = servent_bs;
						}
						break;
					}
				}

				if ( servent_bs.GetState() == BattleCharaBase.State.BATTLE_START )
				{
					continue;
				}
			}
		}
	}

	//------------------------------------------------------------------------------------------
	private void CheckBossBattle()
	{
		BattleBoss enemy_boss = FindBossFromIdx( 0 );
		if ( enemy_boss == null )
		{
			return;
		}

		// A boss with HP at or below zero stops all contact handling, so no new boss fights start.
		if ( enemy_boss.GetHp() <= 0.0f )
		{
			return;
		}

		foreach ( var bs in chara_list )
		{
			if ( bs == null )
			{
				continue;
			}
			if ( bs.IsVisible() == false )
			{
				continue;
			}
			// A character in any of these states is skipped, so only servants that are moving or
			// otherwise free reach the barrier and contact tests below.
			if ( bs.GetState() == BattleCharaBase.State.WAIT )
			{
				continue;
			}
			if ( bs.GetState() == BattleCharaBase.State.BATTLE_START )
			{
				continue;
			}
			if ( bs.GetState() == BattleCharaBase.State.ATTACK )
			{
				continue;
			}
			if ( bs.GetState() == BattleCharaBase.State.DAMAGE )
			{
				continue;
			}
			if ( bs.GetState() == BattleCharaBase.State.KNOCK_BACK )
			{
				continue;
			}
			if ( bs.GetState() == BattleCharaBase.State.BATTLE_END )
			{
				continue;
			}
			if ( bs.GetState() == BattleCharaBase.State.DIE )
			{
				continue;
			}
			if ( bs.GetState() == BattleCharaBase.State.DEATH )
			{
				continue;
			}

			if ( bs is BattleServent )
			{
				BattleServent servent_bs = ( BattleServent )bs;

				// バトル前でターゲットのバリアが機能しているならば、ダメージ表示
				if ( enemy_boss.GetState() == BattleCharaBase.State.GO && CheckBossBarrierBattleContact( servent_bs, enemy_boss ) == true )
				{
					// The barrier is blocking, so the servant is given the boss as its target, put
					// in wait and shown damage again on each frame it stays in range.
					servent_bs.BattleStart( enemy_boss );
					servent_bs.BattleWait();
					servent_bs.Damage();
				}
				// バトル中でターゲットのバリアが機能していないならば、ダメージ表示. Waitを入れてバリア機能を維持 
				else if ( enemy_boss.GetState() == BattleCharaBase.State.BEFORE_ATTACK && CheckBossBarrierBattleContact( servent_bs, enemy_boss ) == true && enemy_boss.CheckBarrier( servent_bs.GetLineIdx() ) == true )
				{
					// In BEFORE_ATTACK the barrier blocks only lanes for which CheckBarrier
					// returns true; servants on other lanes fall through to normal contact.
					servent_bs.BattleStart( enemy_boss );
					servent_bs.BattleWait();
					servent_bs.Damage();
				}
				// バリアに阻まれていなければ、ボスとの接触でバトル開始
				else
				{
					BattleCharaBase.State servent_state = servent_bs.GetState();
					if ( servent_state == BattleCharaBase.State.ATTACK_WAIT )
					{
					}
					else if ( servent_state == BattleCharaBase.State.AFTER_ATTACK )
					{
					}
					else if ( servent_state == BattleCharaBase.State.BATTLE_END )
					{
					}
					else if ( servent_state == BattleCharaBase.State.HOME )
					{
					}
					else
					{
						UnityEngine.Debug.Log( servent_state );
						// The break ends the whole scan, so at most one servant per frame starts a
						// normal boss fight through this branch.
						if ( CheckBossBattleContact( servent_bs, enemy_boss ) == true )
						{
							servent_bs.BattleStart( enemy_boss );
							break;
						}
					}
				}

				if ( servent_bs.GetState() == BattleCharaBase.State.BATTLE_START )
				{
					continue;
				}
			}
		}
	}

	//------------------------------------------------------------------------------------------
	//全てのサーヴァントが動くためにラインにエネミーがいるか判定.
	private bool IsExistEnemyOnLine( BattleServent bs )
	{
		// Servants in these states always count as having an enemy. Otherwise the answer depends
		// on whether the frame's snapshot holds enemies on the servant's lane.
		if ( bs.GetState() == BattleCharaBase.State.READY )
		{
			return true;
		}
		if ( bs.GetState() == BattleCharaBase.State.INITIALIZED )
		{
			return true;
		}
		if ( bs.GetState() == BattleCharaBase.State.LINE_CHANGE )
		{
			return true;
		}
		if ( bs.GetState() == BattleCharaBase.State.LEAVE )
		{
			return true;
		}
		if ( bs.GetState() == BattleCharaBase.State.DIE )
		{
			return true;
		}
		if ( bs.GetState() == BattleCharaBase.State.APPEAR )
		{
			return true;
		}
		if ( bs.GetState() == BattleCharaBase.State.DAMAGE )
		{
			return true;
		}

		if ( lines_enemy_array[ bs.GetLineIdx() ] == null )
		{
			return false;
		}
		if ( lines_enemy_array[ bs.GetLineIdx() ].Length <= 0 )
		{
			return false;
		}

		return true;
	}

	//------------------------------------------------------------------------------------------
	// 置けるラインがなかった場合のサーヴァントのリセット
	public void ResetServent( int id )
	{
		BattleServent bs = FindServent( id );
		if ( bs == null )
		{
			return;
		}

		// The details are saved before ReleaseServent discards the servant. Release writes a death
		// record, and MakeServent's ResetDeathServent clears it again.
		DataBase.UsrPlayer	usr_player		= bs.GetUserPlayer();
		int					idx				= bs.GetIdx();
		int					attribute		= bs.GetAttribute();

		ReleaseServent( bs );

		// 新しく配置
		MakeServent( usr_player, idx, attribute, idx );
	}

	//------------------------------------------------------------------------------------------
	public void Lock()
	{
		// A second Lock does nothing. Otherwise it locks every character and stops Update until
		// UnLock.
		if ( is_exe_lock == true )
		{
			return;
		}

		foreach ( var bs in chara_list )
		{
			if ( bs != null )
			{
				bs.Lock();
			}
		}

		is_exe_lock = true;
	}

	//------------------------------------------------------------------------------------------
	public void UnLock()
	{
		// Mirrors Lock: it unlocks every character only when the manager is locked, then lets
		// Update run again.
		if ( is_exe_lock == false )
		{
			return;
		}

		foreach ( var bs in chara_list )
		{
			if ( bs != null )
			{
				bs.UnLock();
			}
		}

		is_exe_lock = false;
	}

	//------------------------------------------------------------------------------------------
	public void StartBossBattle()
	{
		// From now on Update runs CheckBossBattle instead of CheckBattle. It also skips
		// first-servant tracking, the wall return and both position clamps.
		is_boss_battle = true;
	}

	//------------------------------------------------------------------------------------------
	public void EndBossBattle()
	{
		// Returns Update to the normal lane rules on its next EXE frame.
		is_boss_battle = false;
	}
}

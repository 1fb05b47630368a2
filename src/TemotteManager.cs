/*
 * Spawns, tracks and tears down the four formation slot characters (ServentChara and its
 * subclasses) and their helper TemotteBase objects under one UI parent, and drives them each frame
 * through static shared state. TemotteUpdate is the per-frame entry point. It refreshes per-player
 * flags and finishes pending formation changes once the affected characters are gone. It then
 * respawns missing slot characters and advances each one by its state: queuing it to leave home,
 * choosing a mine with ScanGoToMine, placing it at one of four positions inside a mine, or queuing
 * its exit. After that the departure timers tick and draw order is re-sorted. Initialize must run
 * first, because it sets the parent transforms, the formation, the player array and the per-mine
 * queues that the other methods read. A formation change runs in order: CheckChangeFormation, then
 * ChangeUnitExec, then TemotteUpdate completing each slot.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DataBase;

public class TemotteManager {

	private const string PREFAB_PATH = "Prefab/Temotte";
	/// <summary>
	/// Slot-distance bands used by ScanGoToMine: a distance of 1 to 3 counts as near and 4 to 5 as
	/// middle. Anything else, including 0 and 6 or more, counts as far.
	/// </summary>
	private const int DISTANCE_NEAR			= 3;
	private const int DISTANCE_MIDDLE		= 5;

	private static Transform	t_parent = null;
	private static RectTransform office_rt = null;
	/// <summary>
	/// Character id shown in each of the four formation slots; 0 marks an empty slot.
	/// </summary>
	private static int[] slot_servent_id = new int[4];
	/// <summary>
	/// Ids read back from user data by CheckChangeFormation; each entry is copied into
	/// slot_servent_id only when that slot's pending change completes in TemotteUpdate.
	/// </summary>
	private static int[] check_servent_id = new int[4];
	/// <summary>
	/// While true, TemotteUpdate returns at once; ExeStop and ExeStart flip it and pause or resume
	/// every object.
	/// </summary>
	private static bool is_exe_stop = false;
	/// <summary>
	/// servent_list holds slot characters created with is_servent true; temotte_list holds helpers
	/// created with is_servent false.
	/// </summary>
	private static List<ServentChara>	servent_list = new List<ServentChara>();
	private static List<TemotteBase>	temotte_list = new List<TemotteBase>();

	/// <summary>
	/// Queue of slot characters waiting to come out of home, handled one at a time by
	/// DepartureUpdate; the wait is a frame countdown between appearances.
	/// </summary>
	private static List<ServentChara>	home_departure_list = new List<ServentChara>();
	private static int home_departure_wait = 0;
	/// <summary>
	/// Per-mine state for 16 mines: exit queues, exit countdowns, and mine_exists_ids[mine,
	/// position], which holds the id occupying each of four positions or -1 when the position is
	/// free.
	/// </summary>
	private static List<ServentChara>[]	mine_departure_lists = new List<ServentChara>[16];
	private static int[]				mine_departure_wait = new int[16];
	private static int[,]				mine_exists_ids = new int[16, 4];

	private static bool is_boost	= false;
	private static bool is_select_mode = false;
	/// <summary>
	/// Slot index and character id chosen in select mode; -1 and 0 mean nothing is selected.
	/// </summary>
	private static int	select_mode_slot_idx = -1;
	private static int	select_mode_servent_id = 0;

	private static UsrFormation usrFormation = null;
	/// <summary>
	/// One pending formation change per slot; a null entry means that slot has nothing pending.
	/// </summary>
	private static ChangeFormationInfo[] change_formation_info = new ChangeFormationInfo[4];
	private static UsrPlayer[] player = new UsrPlayer[4];

	/// <summary>
	/// Set by TemotteUpdate to true only on a frame where no slot had a pending change.
	/// </summary>
	private static bool is_all_formation_change = false;

	private static int departure_servent_num = 0;
	private static int tired_servent_num = 0;

	/// <summary>
	/// True only when the last update saw no pending change, the home queue is empty, and every
	/// character in servent_list reports IsAppear. An empty servent_list passes the loop, so the
	/// result then depends only on the first two conditions.
	/// </summary>
	public static bool IsFormationChangeEnd() {
		if(is_all_formation_change && home_departure_list != null && home_departure_list.Count <= 0) {
			bool is_end = true;
			foreach( ServentChara sc in servent_list) {
				if( sc.IsAppear() == false) {
					is_end = false;
					break;
				}
			}
			if( is_end == true) {
				return true;
			}
		}

		return false;
	}

	public static void ExeStop() {
		// The flag guard keeps repeated calls from stopping the objects twice.
		if( is_exe_stop == false) {
			foreach( ServentChara sc in servent_list) {
				sc.ExeStop();
			}
			foreach( TemotteBase tb in temotte_list) {
				tb.ExeStop();
			}
			is_exe_stop = true;
		}
	}

	/// <summary>
	/// Besides resuming, reloads each character's max parameters, so stat changes made while paused
	/// apply on resume.
	/// </summary>
	public static void ExeStart() {
		if( is_exe_stop == true) {
			foreach( ServentChara sc in servent_list) {
				sc.ExeStart();
				sc.ReloadMaxParam();
			}
			foreach( TemotteBase tb in temotte_list) {
				tb.ExeStart();
			}
			is_exe_stop = false;
		}
	}

	/// <summary>
	/// Stores the UI parent and office rect before spawning, because MakeTemotte parents new
	/// objects to t_parent and passes office_rt to them. Release drops any previous objects and
	/// queues first.
	/// </summary>
	public static void Initialize( Transform i_parent, RectTransform i_office_rt) {
		ServentChara sc = null;
		int i= 0;

		t_parent = i_parent;
		office_rt = i_office_rt;
		Release();

		// All 16 by 4 mine positions start free (-1).
		for ( i = 0; i < 16; ++i) {
			for ( int j = 0; j < 4; ++j) {
				mine_exists_ids[i,j] = -1;
			}
		}

		// The queues are reallocated here; AddMineDepartureBuffer and MineDepartureUpdate index
		// into them, so they need this call first.
		for ( i = 0; i < mine_departure_lists.Length; ++i) {
			mine_departure_lists[i] = new List<ServentChara>();
		}

		// Formation 0 supplies the player ids. The loaded player array is passed on so slot ids
		// come from the same objects without a second lookup.
		usrFormation = UserParameter.Instance.GetFormation( 0);
		player = MakeLoadUsrPlayerFromUserParam();
		slot_servent_id = MakeLoadServentIdFromUserParam(player);

		for( i = 0; i < slot_servent_id.Length; ++i) {
			if( slot_servent_id[i] == 0) {
				continue;
			}
			
			sc = (ServentChara)MakeTemotte( true, slot_servent_id[i], i, null, player[i], true);
			if( sc == null) {
				continue;
			}

			// Only characters of param type 0 accept commands; UpdateTiredServentAll later
			// recomputes this flag every frame.
			if( sc.GetParamType() == 0) {
				player[i].command_enabled = true;
			} else {
				player[i].command_enabled = false;
			}
		}

		is_select_mode = false;
		select_mode_servent_id = 0;
		select_mode_slot_idx = -1;

		departure_servent_num = 0;
		is_all_formation_change = false;
	}
	
	public static void Release() {
		ClearChangeFormationInfo();
		ReleaseTemotteAll();
		for( int i = 0; i < mine_departure_lists.Length; ++i) {
			if( mine_departure_lists[i] != null) {
				mine_departure_lists[i].Clear();
			}
		}
		home_departure_wait = 0;
		home_departure_list.Clear();
		servent_list.Clear();
	}

	public static void TemotteUpdate() {
		if( is_exe_stop == true) {
			return;
		}

		ServentChara sc = null;
		UpdateTiredServentAll();
		UpdateAttributeMatchServentAll();
		UpdateTiredServentNum();

		// Boost counts as active when every component of the remaining time is zero or positive.
		// For example, 0d 0h 2m 5s is active, and so is exactly zero. An elapsed boost gives a
		// negative TimeSpan, whose components are all zero or negative, with at least one below
		// zero.
		System.TimeSpan	time_span = SceneMain.CalcBoostTime();
		if( 0 <= time_span.Days && 0 <= time_span.Hours && 0 <= time_span.Minutes && 0 <= time_span.Seconds) {
			is_boost = true;
		} else {
			is_boost = false;
		}

		ServentChara old_sc;
		ServentChara new_sc;

		// Completes pending slot changes in stages. First, at most one helper in DESTROY state
		// belonging to either character is released per slot per frame. While any helper of either
		// character remains, the slot waits. It also waits until both characters are in DESTROY,
		// NONE, IMAGE_READY, INIT or INIT_END. Only then are both characters released and the new
		// id committed.
		for( int i = 0; i < change_formation_info.Length; ++i) {
			ChangeFormationInfo info = change_formation_info[i];
			if( info == null) {
				continue;
			}

			old_sc = info.old_sc;
			new_sc = info.new_sc;

			foreach( TemotteBase tb in temotte_list) {
				if( tb == null) {
					continue;
				}

				if( tb.GetParent() == null) {
					continue;
				}

				if( ( old_sc != null && old_sc == tb.GetParent()) ||
					( new_sc != null && new_sc == tb.GetParent())) {
					if( tb.GetState() == TemotteBase.State.DESTROY) {
						ReleaseTemotte(tb);
						// The break is needed because ReleaseTemotte removes from temotte_list,
						// which is being enumerated.
						break;
					}
				}
			}

			bool is_exist = false;
			foreach( TemotteBase tb in temotte_list) {
				if( ( old_sc != null && old_sc == tb.GetParent()) ||
					( new_sc != null && new_sc == tb.GetParent())) {
					is_exist = true;
					break;
				}
			}

			if( is_exist == true) {
				continue;
			}

			if( old_sc != null) {
				TemotteBase.State state = old_sc.GetState();
				if( state != TemotteBase.State.DESTROY && 
					state != TemotteBase.State.NONE &&
					state != TemotteBase.State.IMAGE_READY &&
					state != TemotteBase.State.INIT &&
					state != TemotteBase.State.INIT_END) {
					continue;
				}
			}

			if( new_sc != null) {
				TemotteBase.State state = new_sc.GetState();
				if( state != TemotteBase.State.DESTROY && 
					state != TemotteBase.State.NONE && 
					state != TemotteBase.State.IMAGE_READY &&
					state != TemotteBase.State.INIT &&
					state != TemotteBase.State.INIT_END) {
					continue;
				}
			}

			// Both characters leave the home queue before release, so DepartureUpdate never reads
			// a destroyed character.
			if( old_sc != null) {
				home_departure_list.Remove(old_sc);
				ReleaseServentChara(old_sc);
			}
			if( new_sc != null) {
				home_departure_list.Remove(new_sc);
				ReleaseServentChara(new_sc);
			}

			// Commits the new id for this slot and clears the pending entry, so the slot counts as
			// settled in the tally below.
			slot_servent_id[i] = check_servent_id[i];
			check_servent_id[i] = 0;
			change_formation_info[i] = null;
		}

		// Counts settled slots; 4 means no change is pending, which is the only case where missing
		// slot characters are respawned and the all-change flag is raised.
		int clear_num = 4;
		if( change_formation_info != null) {
			clear_num = 0;
			for( int i = 0; i < change_formation_info.Length; ++i) {
				if( change_formation_info[i] == null) {
					clear_num++;
				}
			}
		}

		if( clear_num == 4) {
			for( int i = 0; i < 4; ++i) {
				if( slot_servent_id[i] == 0) {
					continue;
				}
				
				sc = FindServentChara( slot_servent_id[i]);
				if( sc == null) {
					// Respawns any slot whose character is not on the field, for example a new
					// character whose slot change just completed.
					sc = (ServentChara)MakeTemotte( true, slot_servent_id[i], i, null, player[i], true);
				}
			}

			is_all_formation_change = true;

		} else {
			is_all_formation_change = false;
		}

		// Advances each slot character by its state; a character with id 0 or no character in the
		// slot is skipped.
		for( int i = 0; i < 4; ++i) {
			sc = FindServentCharaFromIndex( i);
			if( sc == null || sc.GetId() == 0) {
				continue;
			}

			switch( sc.GetState()) {
			case TemotteBase.State.INIT_END:
				// A newly queued character also clears its slot's pending change. A character
				// already queued returns false, which leaves the entry as it is.
				if( AddHomeDepartureBuffer(sc) == true) {
					change_formation_info[i] = null;
				}
				break;
			case TemotteBase.State.FIND_MINE:
				sc.GoToMine( ScanGoToMine(sc));
				break;
			case TemotteBase.State.FIND_ENTER:
				// Returns -1 when all four positions of the target mine are taken; the character
				// stays in FIND_ENTER and retries next frame.
				int pos_idx = GetMinePosIndex(sc);
				if( pos_idx == -1) {
					break;
				}
				sc.EnterMine( GetExistMinePosOffset(pos_idx), pos_idx);
				// Records the occupancy, so GetMinePosIndex for other characters skips this
				// position until ReleaseExistMineIndex frees it on exit.
				SetExistMineIndex(sc);
				break;
			case TemotteBase.State.WORK_END:
				AddMineDepartureBuffer(sc);
				break;
			}
		}

		// Timers run after the state dispatch, so characters queued this frame can act in the same
		// frame; YSort runs last to order everything drawn.
		DepartureUpdate();
		MineDepartureUpdate();
		YSort();
	}

	/// <summary>
	/// Servant path: a master lookup by id returns null without instantiating anything when the id
	/// is unknown. The component class is picked from param_type 0 to 4. Helper path: a plain
	/// TemotteBase is attached and linked to i_parent. Each object is added to its list, and both
	/// paths name it for the hierarchy. For example, id 7 gives "Servent_007", and a parentless
	/// helper with idx 3 gives "Support_999_03".
	/// </summary>
	public static TemotteBase MakeTemotte( bool is_servent, int id, int idx, TemotteBase i_parent, UsrPlayer i_player, bool is_make_balloon=false) {

		MstCharacter msc = null;
		// キャラ名からチェック
		if( is_servent == true) {
			msc = Parameter.Instance.GetCharacter(id);
			if( msc == null) {
				return null;
			}
		}

		// The prefab is loaded from Resources on each call.
		GameObject prefab = Resources.Load( PREFAB_PATH) as GameObject;
		GameObject go = Object.Instantiate(prefab) as GameObject;
		// Passing false keeps the prefab's local layout relative to t_parent instead of its world
		// position.
		go.transform.SetParent( t_parent, false);

		if( is_servent == true) {
			go.name = string.Format( "Servent_{0:000}", id);
			ServentChara sc = null;
			if( msc.param_type == 0) {
				sc = go.AddComponent<ServentChara>();
			} else if( msc.param_type == 1) {
				sc = go.AddComponent<CollectChara>();
			} else if( msc.param_type == 2) {
				sc = go.AddComponent<ImprovementChara>();
			} else if( msc.param_type == 3) {
				sc = go.AddComponent<CraneChara>();
			} else if( msc.param_type == 4) {
				sc = go.AddComponent<ContenaChara>();
			}

			sc.Init( id, idx, office_rt, i_player, is_make_balloon);
			servent_list.Add(sc);
			return sc;
		} else {

			if( i_parent == null) {
				go.name = string.Format( "Support_{0:000}_{1:00}", 999, idx);
			} else {
				go.name = string.Format( "Support_{0:000}_{1:00}", i_parent.GetId(), idx);
			}

			TemotteBase tb = go.AddComponent<TemotteBase>();
			tb.InitBase( id, idx, office_rt, i_parent, i_player);
			temotte_list.Add(tb);
			return tb;
		}
	}

	/// <summary>
	/// Calls Release, unregisters the character, then destroys its GameObject; Unity defers the
	/// actual destruction to the end of the frame.
	/// </summary>
	public static void ReleaseServentChara( ServentChara del_sc) {
		if( del_sc == null) {
			return;
		}
		del_sc.Release();
		servent_list.Remove( del_sc);
		GameObject.Destroy(del_sc.gameObject);
	}

	/// <summary>
	/// Removes the first helper whose parent is the character with that id and whose idx matches.
	/// If no character has that id, sc is null, so the match is against parentless helpers.
	/// </summary>
	public static void DeleteTemotteOneFromIdx( int servent_id, int idx) {
		ServentChara sc = FindServentChara(servent_id);
		foreach( TemotteBase tbase in temotte_list) {
			if( tbase.GetParent() == sc && tbase.GetIdx() == idx) {
				tbase.Release();
				GameObject.Destroy(tbase.gameObject);
				temotte_list.Remove(tbase);
				break;
			}
		}
	}

	/// <summary>
	/// Release runs before removal and destruction, while the object is still intact.
	/// </summary>
	public static void ReleaseTemotte( TemotteBase del_tb) {
		del_tb.Release();
		temotte_list.Remove(del_tb);
		if( del_tb.gameObject != null) {
			GameObject.Destroy(del_tb.gameObject);
		}
	}

	/// <summary>
	/// Iterates backwards because each release removes its entry from the list; helpers are
	/// released before their parent characters.
	/// </summary>
	public static void ReleaseTemotteAll() {
		for( int i = temotte_list.Count - 1; 0 <= i; --i) {
			ReleaseTemotte(temotte_list[i]);
		}
		for( int i = servent_list.Count - 1; 0 <= i; --i) {
			ReleaseServentChara(servent_list[i]);
		}
		temotte_list.Clear();
		servent_list.Clear();
	}
	
	/// <summary>
	/// Returns the first character with the id, or null.
	/// </summary>
	public static ServentChara FindServentChara( int i_id) {
		foreach( ServentChara sc in servent_list) {
			if( sc == null) {
				continue;
			}
			if( sc.GetId() == i_id) {
				return sc;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the first character in the given slot index (0 to 3), or null.
	/// </summary>
	public static ServentChara FindServentCharaFromIndex( int i_idx) {
		foreach( ServentChara sc in servent_list) {
			if( sc == null) {
				continue;
			}
			if( sc.GetIdx() == i_idx) {
				return sc;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Returns the smallest idx not used by any helper of parent. It scans the live children of
	/// t_parent, not temotte_list, and restarts the scan after each hit. For example, with indices
	/// 0, 1 and 3 it steps 0 to 1, then 1 to 2, finds no 2, and returns 2.
	/// </summary>
	public static int EmptyTemotteIndex( ServentChara parent) {
		TemotteBase[] tb = t_parent.GetComponentsInChildren<TemotteBase>();
		int idx = 0;
		bool is_empty = false;
		while( is_empty == false) {
			is_empty = true;
			foreach( TemotteBase base_tb in tb) {
				if( base_tb.GetParent() == parent) {
					if( idx == base_tb.GetIdx()) {
						idx++;
						is_empty = false;
						break;
					}
				}
			}
		}
		return idx;
	}

	/// <summary>
	/// Highest idx among helpers whose parent has the id, or -1 when it has none.
	/// </summary>
	public static int FindTemotteMaxIndex( int servent_id) {

		int max_idx = -1;

		foreach( TemotteBase tb in temotte_list) {
			if( tb.GetParent() == null) {
				continue;
			}

			if( tb.GetParent().GetId() == servent_id) {
				if( tb.GetIdx() > max_idx) {
					max_idx = tb.GetIdx();
				}
			}
		}
		return max_idx;
	}

	/// <summary>
	/// Counts helpers whose parent has the id; parentless helpers are ignored.
	/// </summary>
	public static int GetTemotteNum( int servent_id) {
		int temotte_num = 0;
		foreach( TemotteBase tb in temotte_list) {
			if( tb.GetParent() == null) {
				continue;
			}

			if( tb.GetParent().GetId() == servent_id) {
				temotte_num++;
			}
		}
		return temotte_num;
	}

	public static bool IsBoost() {
		return is_boost;
	}

	/// <summary>
	/// Deduplicates by id; returns true only when the character was newly queued.
	/// </summary>
	public static bool AddHomeDepartureBuffer( ServentChara sc) {
		if( sc == null) {
			return false;
		}

		foreach( ServentChara buf in home_departure_list) {
			if( buf.GetId() == sc.GetId()) {
				return false;
			}
		}
		home_departure_list.Add(sc);

		return true;
	}

	/// <summary>
	/// Handles only the queue head, and only after the countdown reaches zero; each action resets
	/// the wait to 10 to 29 frames (the upper bound is exclusive). A head in INIT_END appears but
	/// stays queued, so on later turns its helpers are brought out. A head in GO_HOME is dropped. A
	/// head with IsUseUIOnly blocks the queue without being popped.
	/// </summary>
	private static void DepartureUpdate() {

		if( home_departure_list.Count > 0) {
			if( home_departure_wait <= 0) {

				ServentChara buf_sc = home_departure_list[0];
				if( buf_sc == null) {
					return;
				}

				// Returns without popping, so this character stays at the head.
				if( buf_sc.IsUseUIOnly() == true) {
					return;
				}

				if( buf_sc.GetState() == TemotteBase.State.INIT_END) {
					buf_sc.Appear();
					home_departure_wait = Random.Range( 10, 30);
				} else if( buf_sc.GetState() == TemotteBase.State.GO_HOME) {
					home_departure_wait = Random.Range( 10, 30);
					home_departure_list.Remove( buf_sc);
				} else {
					// サーバントカードじゃなければリスト除外
					if( buf_sc.GetParamType() != 0) {
						home_departure_list.Remove( buf_sc);
						return;
					}
					
					// サーバント呼び出し中にお手伝いが残っていたら、出しきったら
					// wait入れて呼び出し

					bool is_list_out = true;
					// While any helper is still loading (NONE, IMAGE_READY, INIT), the head waits.
					// Otherwise the first helper in INIT_END appears, one per turn, and the head
					// is dropped once none is left to appear.
					foreach( TemotteBase tb in temotte_list) {
						if( tb.GetParent() == buf_sc) {
							if( tb.GetState() == TemotteBase.State.NONE || 
								tb.GetState() == TemotteBase.State.IMAGE_READY ||
								tb.GetState() == TemotteBase.State.INIT) {
								return;
							} else if( tb.GetState() == TemotteBase.State.INIT_END) {
								is_list_out = false;
								tb.Appear();

								home_departure_wait = Random.Range( 10, 30);
								break;
							}
						}
					}

					// お手伝いキャラが一人もいなくなったらリストから外す
					if( is_list_out == true) {
						home_departure_list.Remove( buf_sc);
						return;
					}

				}

			} else {
				home_departure_wait--;
			}
		}
	}

	/// <summary>
	/// Queues under the character's target mine index, which must be 0 to 15; a character already
	/// queued by id is not added twice.
	/// </summary>
	private static void AddMineDepartureBuffer( ServentChara sc) {

		foreach( ServentChara buf_sc in mine_departure_lists[sc.GetTargetMineIndex()]) {
			if( buf_sc.GetId() == sc.GetId()) {
				return;
			}
		}
		mine_departure_lists[sc.GetTargetMineIndex()].Add(sc);
	}

	/// <summary>
	/// For each mine with queued characters, once its countdown reaches zero the first WORK_END
	/// character frees its position and exits, and the countdown resets to 30 to 49 frames. The
	/// return means at most one exit happens per frame. Mines after the exiting one do not tick
	/// their countdowns on that frame.
	/// </summary>
	private static void MineDepartureUpdate() {
		int idx = 0;
		foreach( List<ServentChara> sc_list in mine_departure_lists) {
			if( sc_list.Count > 0) {
				if( mine_departure_wait[idx] <= 0) {

					foreach( ServentChara sc in sc_list) {
						if( sc.GetState() == TemotteBase.State.WORK_END) {
							ReleaseExistMineIndex(sc);
							sc.ExitMine();
							mine_departure_wait[idx] = Random.Range(30, 50);
							// Removal during the foreach is followed at once by return, so
							// enumeration never continues over the changed list.
							sc_list.Remove(sc);
							return;
						}
					}

				} else if( mine_departure_wait[idx] > 0) {
					mine_departure_wait[idx]--;
				}
			}

			idx++;
		}
	}

	/// <summary>
	/// Type 2 characters only take a mine that no slot character currently targets, which includes
	/// one they already target themselves. Other types skip a mine whose IsChange is true or that a
	/// type 2 character targets.
	/// </summary>
	public static bool IsGoToMine( MineObject mo, ServentChara sc) {
		if( mo == null || sc == null) {
			return false;
		}

		if( sc.GetParamType() == 2) {
			if( GetGoToMineNum( mo.GetIdx()) != 0) {
				return false;
			}
		} else {
			// 改修パラメータ以外（サーバントパラメータ）は、
			// Mineが牽引中 もしくは 改修機に占有されているならスキップ
			if( mo.IsChange() == true) {
				return false;
			}
			if( IsImprovementExistMine( mo.GetIdx()) == true) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Picks the existing mine with the smallest x distance to the character. Ties go to the higher
	/// index because of &lt;=. For example, mines at x 0, 100 and 200 with the character at 150
	/// give distances 150, 50 and 50, so the result is 2. With no mines it returns -1.
	/// </summary>
	public static int FindPlaceIndex( ServentChara sc, bool is_check_imp_exist=false) {
		
		// 端末のX座標から一番近い端末idを割り出して返す
		int place_idx = -1;
		float old_dist = -1.0f;

		if( sc == null) {
			return -1;
		}

		for( int i = 0; i < 16; ++i) {
			MineObject mine_buf = MineManager.FindMineObject( i);
			if( mine_buf == null) {
				continue;
			}

			float dist = Mathf.Abs( mine_buf.GetPos().x - sc.GetPos().x);

			if( place_idx == -1) {
				old_dist = dist;
				place_idx = i;
			} else if( dist <= old_dist) {
				old_dist = dist;
				place_idx = i;
			}
		}

		return place_idx;
	}

	/// <summary>
	/// Chooses a mine around a pivot: the target mine, or else the nearest mine, with 8 used
	/// instead when IsHomeFindMine is set. It lists existing mines to each side of the pivot,
	/// nearest first, and keeps the side given by prio_dir, falling back to the other side when it
	/// is empty. It then picks by distance band or same attribute, and finally by random tries. The
	/// home-find flag is cleared on every path that gets this far.
	/// </summary>
	public static MineObject ScanGoToMine( ServentChara sc) {
		if( sc == null) {
			return null;
		}

		// sc.GetTargetMine()が-1だった場合は 一番近いsc.place_idxと飛ばす
		// 飛ばした先からスキャンでどこに飛ばすか設定する
		DataBase.MstCharacter msc = Parameter.Instance.GetCharacter( sc.GetId());
		if( msc == null) {
			return null;
		}

		int base_place_idx = -1;
		if( sc.GetTargetMineIndex() == -1) {
			base_place_idx = FindPlaceIndex(sc, true);
		} else {
			base_place_idx = sc.GetTargetMineIndex();
		}
		if( base_place_idx == -1) {
			return null;
		}

		MineObject go_to_mine	= null;
		int[] left_array = new int[16];
		int[] right_array = new int[16];
		int[] prio_array;
		int[] same_attr_prio_array = new int[16];

		for( int i = 0; i < 16; ++i) {
			left_array[i]	= -1;
			right_array[i]	= -1;
			same_attr_prio_array[i] = -1;
		}

		int j = 0;
		int start_loop_count	= 0;
		int distance			= 0;
		
		// home find mineの場合は8始まり
		if( sc.IsHomeFindMine() == true) {
			start_loop_count = 8;
		} else {
			start_loop_count = base_place_idx;
		}

		// 自分の左端までのprio_array作成
		for( int i = start_loop_count - 1; 0 <= i; --i) {

			MineObject mine_buf = MineManager.FindMineObject( i);
			if( mine_buf == null) {
				continue;
			}
			left_array[j]	= i;
			j++;
		}

		// home find mineの場合は8始まり
		if( sc.IsHomeFindMine() == true) {
			start_loop_count = 8;
		} else {
			start_loop_count = base_place_idx;
		}

		// 自分の右端までのprio_array作成
		j = 0;
		// right_array lists existing mines from the pivot upward; for example, pivot 8 with all
		// mines present gives 9 through 15.
		for( int i = start_loop_count + 1; i < 16; ++i) {

			MineObject mine_buf = MineManager.FindMineObject( i);
			if( mine_buf == null) {
				continue;
			}
			
			right_array[j] = i;
			j++;
		}

		// Mine配列の設定 左右どちらを優先するか
		if( msc.prio_dir == 0) {
			if( left_array[0] == -1) {
				prio_array = right_array;
			} else {
				prio_array = left_array;
			}
		} else {
			if( right_array[0] == -1) {
				prio_array = left_array;
			} else {
				prio_array = right_array;
			}
		}

		// 優先方向に工場端⇔Mineがない場合は即終了
		if( prio_array[0] == -1) {
			sc.SetHomeFindMine(false);
			return null;
		}
		
		// 優先設定に従い、行くべきMineを探す
		int mine_idx = -1;
		// 優先距離設定
		if( 0 <= msc.prio_dist && msc.prio_dist <= 2) {

			for( int i = 0; i < prio_array.Length; ++i) {
				if( prio_array[i] == -1) {
					break;
				}

				MineObject mo = MineManager.FindMineObject(prio_array[i]);
				if( IsGoToMine( mo, sc) == false) {
					continue;
				}

				// home find mineの場合は8始まり
				if( sc.IsHomeFindMine() == true) {
					distance = Mathf.Abs( 8 - prio_array[i]);
				} else {
					distance = Mathf.Abs( base_place_idx - prio_array[i]);
				}

				if( 1 <= distance && distance <= DISTANCE_NEAR) {
					if( msc.prio_dist == 2) {
						mine_idx = prio_array[i];
						break;
					}
				} else if( DISTANCE_NEAR < distance && distance <= DISTANCE_MIDDLE) {
					if( msc.prio_dist == 1) {
						mine_idx = prio_array[i];
						break;
					}
				} else {
					if( msc.prio_dist == 0) {
						mine_idx = prio_array[i];
						break;
					}
				}
			}
		}

		// 同じ属性のMineを探す
		if( mine_idx == -1 && msc.prio_dist == 3) {
			int check = 0;
			for( int i = 0; i < 16; ++i) {
				MineObject mine_obj_buf = MineManager.FindMineObject( prio_array[i]);
				if( mine_obj_buf == null) {
					continue;
				}
				if( IsGoToMine( mine_obj_buf, sc) == false) {
					continue;
				}

				if( System.Array.IndexOf( Define.attrNameTbl, msc.type) + 1 == mine_obj_buf.GetId()) {
					same_attr_prio_array[check] = i;
					check++;
				}
			}

			for( int i = 0; i < same_attr_prio_array.Length; ++i) {
				if( same_attr_prio_array[i] == -1) {
					break;
				}

				mine_idx = prio_array[same_attr_prio_array[i]];
				break;
			}
		}


		// Mineが見つからない場合は、完全ランダムで行く先を決める
		if( mine_idx == -1) {
			// Up to 10 random tries over all 16 prio_array slots; slots past the end of the list
			// hold -1 and are skipped, so the search can end with no mine.
			for( int i = 0; i < 10; ++i) {
				int rand = Random.Range(0, 16);
				if( prio_array[rand] != -1) {
					if( IsGoToMine( MineManager.FindMineObject(prio_array[rand]), sc) == false) {
						continue;
					}
					mine_idx = prio_array[rand];
					break;
				}
			}
		}

		sc.SetHomeFindMine(false);
		go_to_mine = MineManager.FindMineObject( mine_idx);

		return go_to_mine;
	}

	// 端末に入るposの確認をしイン
	public static int GetMinePosIndex( ServentChara sc) {
		// 端末先の牽引中サーバントの現在のポジション決定
		// まずはKeyを調べて、空だったらかぶってないIndexを返し
		MineObject mo = sc.GetTargetMineObject();
		if (mo == null) {
			return -1;
		}

		for( int i = 0; i < 4; ++i) {
			if( mine_exists_ids[mo.GetIdx(),i] == sc.GetId()) {
				return i;
			}
		}

		for( int i = 0; i < 4; ++i) {
			if( mine_exists_ids[mo.GetIdx(),i] == -1) {
				return i;
			}
		}

		return -1;
	}

	// とりあえず、サーバントパラメータ、人間、改修機とごっちゃにする
	public static int GetGoToMineNum(int mine_idx) {
		int num = 0;
		for( int i = 0; i < 4; ++i) {
			ServentChara sc = FindServentCharaFromIndex(i);
			if( sc == null) {
				continue;
			}

			MineObject mine = sc.GetTargetMineObject();
			if( mine == null) {
				continue;
			}
			if( mine.GetIdx() == mine_idx) {
				num++;
			}
		}

		return num;
	}

	/// <summary>
	/// True when a type 2 slot character targets the mine.
	/// </summary>
	public static bool IsImprovementExistMine( int mine_idx) {

		for( int i = 0; i < 4; ++i) {
			ServentChara sc = FindServentCharaFromIndex(i);
			if( sc == null) {
				continue;
			}
			
			if( sc.GetParamType() == 2) {
				MineObject mine = sc.GetTargetMineObject();
				if( mine == null) {
					continue;
				}

				if( mine.GetIdx() == mine_idx) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Both indices come from the character, so its target mine (0 to 15) and enter position (0 to
	/// 3) must be set before this call.
	/// </summary>
	public static void SetExistMineIndex( ServentChara sc) {
		mine_exists_ids[sc.GetTargetMineIndex(), sc.GetEnterMineIdx()] = sc.GetId();
	}

	public static void ReleaseExistMineIndex( ServentChara sc) {
		mine_exists_ids[sc.GetTargetMineIndex(), sc.GetEnterMineIdx()] = -1;
	}
	
	/// <summary>
	/// Number of occupied positions in the mine, 0 to 4.
	/// </summary>
	public static int GetWorkMineNum( int mine_idx) {
		int num = 0;
		for( int i = 0; i < 4; ++i) {
			if( mine_exists_ids[mine_idx, i] != -1) {
				num++;
			}
		}
		return num;
	}
	
	/// <summary>
	/// Four standing spots in two rows: 0 and 1 sit at x -64 and +64, higher up; 2 and 3 sit at x
	/// -32 and +32, lower down. Any other index gives zero offset.
	/// </summary>
	public static Vector2 GetExistMinePosOffset( int mine_pos_index) {
		Vector2 offset = Vector2.zero;
		switch( mine_pos_index) {
		case 0:
			offset.x -= 64;
			offset.y += 31;
			break;
		case 1:
			offset.x += 64;
			offset.y += 30;
			break;
		case 2:
			offset.x -= 32;
			offset.y += 11;
			break;
		case 3:
			offset.x += 32;
			offset.y += 10;
			break;
		}
		return offset;
	}

	/// <summary>
	/// Ignores an out-of-range slot, a reselect of the current slot, or a slot with no player.
	/// Otherwise it cancels the previous selection's waiting order and puts the new slot's
	/// character into waiting.
	/// </summary>
	public static void ChangeSelectMode( int slot_idx) {
		if( 0 > slot_idx || 4 <= slot_idx) {
			return;
		}

		if( select_mode_slot_idx == slot_idx) {
			return;
		}

		if( player[slot_idx] == null) {
			return;
		}

		if( select_mode_slot_idx != slot_idx) {
			ServentChara old_sc = FindServentCharaFromIndex( select_mode_slot_idx);
			if( old_sc != null) {
				old_sc.CancelWaitingOrder();
			}
		}

		ServentChara sc = FindServentCharaFromIndex( slot_idx);
		if( sc != null) {
			sc.WaitingOrder();
		}

		is_select_mode = true;
		select_mode_slot_idx = slot_idx;
		select_mode_servent_id = player[slot_idx].character_id;
	}

	/// <summary>
	/// Cancels waiting on every character, not just the selected one, then clears the selection.
	/// </summary>
	public static void CancelSelectMode() {
		if( is_select_mode == false) {
			return;
		}

		foreach( ServentChara sc in servent_list) {
			sc.CancelWaitingOrder();
		}

		is_select_mode = false;
		select_mode_slot_idx= -1;
		select_mode_servent_id = 0;
	}
	
	/// <summary>
	/// Sends the selected character to the mine if IsGoToMine allows it. The mode itself stays
	/// active afterwards. A character on its way home is not commanded, and no command is sent when
	/// the mine is already its target.
	/// </summary>
	public static void ApplySelectMode( int mine_idx) {
		if( is_select_mode == false) {
			return;
		}

		ServentChara sc = FindServentCharaFromIndex( select_mode_slot_idx);
		if( sc == null) {
			return;
		}

		MineObject mo = MineManager.FindMineObject(mine_idx);
		if( mo == null) {
			return;
		}

		if( IsGoToMine( mo, sc) == false) {
			return;
		}

		sc.CancelWaitingOrder();

		if( sc.IsGoHome() == true) {
			return;
		}

		if( sc.GetTargetMineIndex() != mine_idx) {
			sc.ExeCommand(mine_idx);
		}
	}

	/// <summary>
	/// Reloads slot ids through the formation loaded in Initialize into check_servent_id, which
	/// ChangeUnitExec and TemotteUpdate later read; returns true on the first slot that differs.
	/// </summary>
	public static bool CheckChangeFormation() {
		check_servent_id = MakeLoadServentIdFromUserParam();
		for( int i = 0; i < 4; ++i) {
			if( check_servent_id[i] != slot_servent_id[i]) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// For each slot whose id differs, records a ChangeFormationInfo and sends both characters
	/// home. If the new character is already on the field this is a SWAP, otherwise a CHANGE. For
	/// example, [5,7,0,0] to [7,5,0,0] makes slot 0 a SWAP with new slot index 1. A slot that
	/// already has a pending entry only gets its new side updated.
	/// </summary>
	public static void ChangeUnitExec() {
		ChangeFormationInfo info = null;
		ServentChara old_sc = null;
		ServentChara new_sc = null;

		int[] a_slot_servent_id = new int[slot_servent_id.Length];
		int[] old_array = new int[4];
		int[] new_array = new int[4];
		bool is_list_clear = false;
		
		player = MakeLoadUsrPlayerFromUserParam();

		for( int i = 0; i < 4; ++i) {
			old_array[i] = -1;
			new_array[i] = -1;
		}

		for( int i = 0; i < 4; ++i) {
			if( slot_servent_id[i] == check_servent_id[i]) {
				continue;
			}
			
			old_sc = FindServentChara( slot_servent_id[i]);
			new_sc = FindServentChara( check_servent_id[i]);
			old_array[i] = slot_servent_id[i];
			new_array[i] = check_servent_id[i];

			if( change_formation_info[i] == null) {
				info = new ChangeFormationInfo();
				info.old_sc = old_sc;
				info.new_sc = new_sc;
				info.old_servent_id = slot_servent_id[i];
				info.new_servent_id = check_servent_id[i];
				info.old_servent_slot_idx = i;
				info.new_servent_slot_idx = -1;

				// 新しいスロット番号の設定
				// もし、変更先にサーバントがいなければ新しいスロット番号が見つからないので
				// 古いスロット数のチェック側で取得するようにする
				if( info.new_sc != null) {
					info.new_servent_slot_idx = info.new_sc.GetIdx();
				} else {
					// For an emptied slot, with no character of id 0 on the field, the new slot is
					// wherever the old id reappears. For example, [5,7,0,0] to [0,7,5,0] gives
					// slot 0 a new slot index of 2.
					if( info.new_servent_id == 0) {
						for( int j = 0; j < 4; ++j) {
							if( check_servent_id[j] == info.old_servent_id) {
								info.new_servent_slot_idx = j;
								break;
							}
						}
					}
				}

				info.is_return_home_old = false;
				info.is_return_home_new = false;
				// 編成変更なしの場合は、入れ替えか変更かの判断をnew_scがnullか要素チェック
				if( info.new_sc == null) {
					info.type = ChangeFormationInfo.Type.CHANGE;
				} else {
					info.type = ChangeFormationInfo.Type.SWAP;
				}

				change_formation_info[i] = info;

				if( info.old_sc != null) {
					info.old_sc.ExeGoHome();
				}
				if( info.new_sc != null) {
					info.new_sc.ExeGoHome();
				}

			} else {
				info = change_formation_info[i];
				info.new_sc = FindServentChara( check_servent_id[i]);
				info.new_servent_id = check_servent_id[i];
			}
		}
	}

	/// <summary>
	/// False while a matching pending change still waits for characters to get home: type NONE
	/// needs both flags, and CHANGE needs the old one. Other types and unmatched characters give
	/// true; a null character gives false.
	/// </summary>
	private static bool IsDepartureFromChangeFormation( ServentChara sc) {
		
		if( sc == null) {
			return false;
		}

		for( int i = 0; i < change_formation_info.Length; ++i) {
			if( change_formation_info[i] == null) {
				continue;
			}
			
			if( change_formation_info[i].old_servent_id == sc.GetId() || change_formation_info[i].new_servent_id == sc.GetId()) {
				if( change_formation_info[i].type == ChangeFormationInfo.Type.NONE) {
					if( change_formation_info[i].is_return_home_old == false) {
						return false;
					}
					if( change_formation_info[i].is_return_home_new == false) {
						return false;
					}
				} else if( change_formation_info[i].type == ChangeFormationInfo.Type.CHANGE) {
					if( change_formation_info[i].is_return_home_old == false) {
						return false;
					}
				} else if( change_formation_info[i].type == ChangeFormationInfo.Type.MAKE_CHANGE) {
					// とりあえず、つくりかえで正常動作を先に
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Sets the return flag on every pending entry whose old or new character is sc, so a character
	/// in two entries is marked in both.
	/// </summary>
	public static void RegistReturenHomeToChangeFormation( ServentChara sc) {
		
		for( int i = 0; i < change_formation_info.Length; ++i) {
			if( change_formation_info[i] != null) {
				if( change_formation_info[i].old_sc == sc) {
					change_formation_info[i].is_return_home_old = true;
				}

				if( change_formation_info[i].new_sc == sc) {
					change_formation_info[i].is_return_home_new = true;
				}
			}
		}
	}

	public static void ClearChangeFormationInfo() {
		for( int i = 0; i < change_formation_info.Length; ++i) {
			change_formation_info[i] = null;
		}
	}

	/// <summary>
	/// Reloads max parameters for slot characters; the result is always false.
	/// </summary>
	public static bool UpdateServentParam() {

		for( int i = 0; i < 4; ++i) {
			ServentChara sc = FindServentCharaFromIndex( i);
			if( sc == null) {
				continue;
			}

			// パラメータのLoad
			sc.ReloadMaxParam();
		}

		return false;
	}

	public static void TemotteAllRecovery( int slot_idx) {
		ServentChara sc = FindServentCharaFromIndex( slot_idx);
		if( sc != null) {
			sc.RecoveryTemotte(-1);
		}
	}

	/// <summary>
	/// Builds the slot player array from formation player ids; an entry is null when no player
	/// matches.
	/// </summary>
	public static UsrPlayer[] MakeLoadUsrPlayerFromUserParam() {

		UsrPlayer[] players = new UsrPlayer[4];

		for( int i = 0; i < 4; ++i) {
			switch( i) {
			case 0:
				players[i] = UserParameter.Instance.GetPlayerFromPlayerID( usrFormation.player_id_1);
				break;
			case 1:
				players[i] = UserParameter.Instance.GetPlayerFromPlayerID( usrFormation.player_id_2);
				break;
			case 2:
				players[i] = UserParameter.Instance.GetPlayerFromPlayerID( usrFormation.player_id_3);
				break;
			case 3:
				players[i] = UserParameter.Instance.GetPlayerFromPlayerID( usrFormation.player_id_4);
				break;
			}
		}

		return players;
	}

	/// <summary>
	/// Uses the given players when passed, otherwise looks them up through the formation; a missing
	/// player yields id 0 (empty slot).
	/// </summary>
	public static int[] MakeLoadServentIdFromUserParam(UsrPlayer[] players=null) {

		UsrPlayer player = null;
		int[] ids = new int[4];

		if( players == null) {
			for( int i = 0; i < 4; ++i) {
				switch( i) {
				case 0:
					player = UserParameter.Instance.GetPlayerFromPlayerID( usrFormation.player_id_1);
					break;
				case 1:
					player = UserParameter.Instance.GetPlayerFromPlayerID( usrFormation.player_id_2);
					break;
				case 2:
					player = UserParameter.Instance.GetPlayerFromPlayerID( usrFormation.player_id_3);
					break;
				case 3:
					player = UserParameter.Instance.GetPlayerFromPlayerID( usrFormation.player_id_4);
					break;
				}

				if( player == null) {
					ids[i] = 0;
				} else {
					ids[i] = player.character_id;
				}
			}
		} else {
			for( int i = 0; i < 4; ++i) {
				if( players[i] == null) {
					ids[i] = 0;
				} else {
					ids[i] = players[i].character_id;
				}
			}
		}

		return ids;
	}

	/// <summary>
	/// Writes back the cached slot players, skipping empty slots.
	/// </summary>
	public static void PlayersSave() {
		for( int i = 0; i < 4; ++i) {
			if( player[i] != null) {
				UserParameter.Instance.SetPlayer( player[i]);
			}
		}
	}

	/// <summary>
	/// Orders all characters and helpers by anchored y, highest first, using a pairwise swap sort.
	/// Anything whose GetParent() is null is treated as 10 units lower. Sibling indices are then
	/// set in that order, so lower objects render on top. For example, y 50, 20 and a parentless 25
	/// (treated as 15) end up ordered 50, 20, 25.
	/// </summary>
	public static void YSort() {

		TemotteBase[] tb_array = new TemotteBase[servent_list.Count + temotte_list.Count];
		TemotteBase tb_buffer = null;

		int tb_index = 0;
		foreach( TemotteBase base_base in servent_list) {
			tb_array[tb_index] = base_base;
			tb_index++;
		}
		foreach( TemotteBase base_tb in temotte_list) {
			tb_array[tb_index] = base_tb;
			tb_index++;
		}

		Vector2 a_anchored;
		Vector2 b_anchored;
		tb_index = 0;
		for( ; tb_index < tb_array.Length - 1; ++tb_index) {
			for( int i = tb_index + 1; i < tb_array.Length; i++) {
				a_anchored = tb_array[tb_index].GetComponent<RectTransform>().anchoredPosition;
				b_anchored = tb_array[i].GetComponent<RectTransform>().anchoredPosition;

				if( tb_array[tb_index].GetParent() == null) {
					a_anchored.y -= 10;
				}
				if( tb_array[i].GetParent() == null) {
					b_anchored.y -= 10;
				}

				if( a_anchored.y < b_anchored.y) {
					tb_buffer = tb_array[tb_index];
					tb_array[tb_index] = tb_array[i];
					tb_array[i] = tb_buffer;
				}
			}
		}

		for( tb_index = 0; tb_index < tb_array.Length; tb_index++) {
			tb_array[tb_index].GetComponent<RectTransform>().SetSiblingIndex(tb_index);
		}
	}

	/// <summary>
	/// The cast holds because MakeTemotte attaches CollectChara for param type 1.
	/// </summary>
	public static void UpdateCollectCharaSideLimit() {
		for( int i = 0; i < 4; ++i) {
			ServentChara sc = FindServentCharaFromIndex(i);
			if( sc != null) {
				if( sc.GetParamType() == 1) {
					CollectChara cc = ( CollectChara)sc;
					cc.MakeWallPoint();
				}
			}
		}
	}

	public static void UpdateRecoveryPanelAll() {
		foreach( ServentChara sc in servent_list) {
			sc.UpdateBalloonStatus();
		}
	}

	public static void ShowIconAll() {
		foreach( ServentChara sc in servent_list) {
			sc.ShowIcon();
		}
	}

	public static void HideIconAll() {
		foreach( ServentChara sc in servent_list) {
			sc.HideIcon();
		}
	}

	public static void ShowTalkBalloonAll() {
		foreach( ServentChara sc in servent_list) {
			sc.ShowTalkBalloon();
		}
	}

	public static void HideTalkBalloonAll() {
		foreach( ServentChara sc in servent_list) {
			sc.HideTalkBalloon();
		}
	}

	// 家からの出撃中のサーバント数カウントアップ
	public static void CompleteDeparture() {
		departure_servent_num++;
	}

	// 家に帰宅して、出庫したサーバント数カウントダウン
	public static void CompleteExit() {
		departure_servent_num--;
	}

	public static int GetDepartureServentNum() {
		return departure_servent_num;
	}

	public static int GetTiredServentNum() {
		return tired_servent_num;
	}

	/// <summary>
	/// Counts appeared characters with GetHpPercent() below 10; feeds GetTiredServentNum.
	/// </summary>
	private static void UpdateTiredServentNum() {
		tired_servent_num = 0;
		foreach( ServentChara sc in servent_list) {
			if( sc == null) {
				continue;
			}
			if( sc.IsAppear() == true && sc.GetHpPercent() < 10) {
				tired_servent_num++;
			}
		}
	}

	/// <summary>
	/// Runs over every player in user data, not just the formation, and overrides the command flag
	/// set in Initialize each frame. Non-type-0 players get all flags cleared. Type 0 players are
	/// tired, and cannot take commands, when hp/hp_max is below 0.1.
	/// </summary>
	public static void UpdateTiredServentAll() {
		DataBase.MstCharacter mst;
		float hp_percent;
		foreach( UsrPlayer player in UserParameter.Instance.GetPlayerAll()) {
			if( player == null) {
				continue;
			}

			mst = Parameter.Instance.GetCharacter( player.character_id);
			if( mst == null) {
				continue;
			}

			if( mst.param_type != 0) {
				player.command_enabled = false;
				player.is_attribute_match = false;
				player.is_tired = false;
				continue;
			}

			hp_percent = player.hp / player.hp_max;
			if( hp_percent < 0.1f) {
				player.command_enabled = false;
				player.is_tired = true;
			} else {
				player.command_enabled = true;
				player.is_tired = false;
			}
		}
	}

	/// <summary>
	/// For type 0 players whose character is on the field, the flag is true only when the
	/// character's attribute equals its target mine's attribute. Players not on the field keep
	/// their previous flag.
	/// </summary>
	public static void UpdateAttributeMatchServentAll() {
		DataBase.MstCharacter mst;
		bool is_sentaku = false;
		ServentChara sc;
		foreach( UsrPlayer player in UserParameter.Instance.GetPlayerAll()) {
			if( player == null) {
				continue;
			}

			mst = Parameter.Instance.GetCharacter( player.character_id);
			if( mst == null) {
				continue;
			}

			if( mst.param_type != 0) {
				player.command_enabled = false;
				player.is_attribute_match = false;
				player.is_tired = false;
				continue;
			}

			is_sentaku = false;
			foreach( ServentChara servent in servent_list) {
				if( servent == null) {
					continue;
				}
				if( servent.GetId() == player.character_id) {
					is_sentaku = true;
					break;
				}
			}

			if( is_sentaku == true) {
				sc = FindServentChara( player.character_id);
				if( sc != null) {
					player.is_attribute_match = false;
					if( sc.GetTargetMineObject() != null) {
						if( sc.GetAttribute() == sc.GetTargetMineObject().GetAttribute()) {
							player.is_attribute_match = true;
						}
					}
				}
			}
		}
	}

	public static void UpdateFormationInServentMasterInfo() {
		foreach( ServentChara sc in servent_list) {
			if( sc == null) {
				continue;
			}
			sc.ReloadMaxParam();
		}
	}

	public static void UseDrinkConnectEnd( int servent_id) {
		ServentChara sc = FindServentChara( servent_id);
		if( sc == null) {
			return;
		}
		sc.DrinkButtonConnectEnd();
	}

	/// <summary>
	/// Unlike PlayersSave, saves each field character's own UsrPlayer, skipping id 0.
	/// </summary>
	public static void SaveFormationHp() {
		foreach( ServentChara sc in servent_list) {
			if( sc != null && sc.GetId() != 0) {
				UserParameter.Instance.SetPlayer( sc.GetUsrPlayer());
			}
		}
	}
}

/*
 * Runs a helper character's per-update state machine. The character grows into the scene, moves to
 * a target mine and then its entrance, and works there. Afterwards it exits and either looks for
 * another mine or walks home and shrinks out. The work is a five-step sequence in UpdateWork,
 * tracked by seq. It asks MineManager for mine indices, swaps those mines out with a chosen
 * attribute, waits for them, swaps them back in and waits again. Delays counted in updates come
 * from the master stamina and recovery values, and imp_mines_idx uses -1 for unused slots between
 * cycles.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 番頭のクラス
/// </summary>
public class ImprovementChara : ServentChara
{
	private int seq;

	/// <summary>
	/// Mine indices touched by the current work cycle. Every loop in UpdateWork skips slots holding
	/// -1.
	/// </summary>
	private int[] imp_mines_idx;

	#region 初期化処理関数
	/// <summary>
	/// 初期化
	/// </summary>
	public override void Init(int i_id, int i_idx, RectTransform i_home_rt, DataBase.UsrPlayer i_player, bool is_make_balloon = false, bool i_is_use_ui_only = false)
	{
		base.Init(i_id, i_idx, i_home_rt, i_player, is_make_balloon, i_is_use_ui_only);
		imp_mines_idx = new int[16];
		for (int i = 0; i < 16; i++) {
			imp_mines_idx[i] = -1;
		}
	}
	
	
	/// <summary>
	/// 全パラメータ削除
	/// </summary>
	public override void Release()
	{
		base.Release();
	}

	#endregion

	#region 更新関数
	/// <summary>
	/// 状態別更新
	/// </summary>
	public override void UpdateState()
	{
		if(is_exe_stop == true)
		{
			return;
		}

		switch( state )
		{
		case State.NONE:
			break;
		case State.IMAGE_READY:
			if( img == null ){ break; }
			if( img.sprite == null ){ break; }
			if( img.sprite.texture == null ){ break; }
			
			// サイズの設定
			Vector2 scale = new Vector2(img.sprite.texture.width, img.sprite.texture.height );
			rt.sizeDelta = scale;
			
			state = State.INIT;
			break;
		case State.INIT:
			
			state = State.INIT_END;
			break;
		case State.INIT_END:
			s_state = ServentState.INITED;
			break;
		case State.WORLD_IN:
			s_state = ServentState.DEPARTURE;
			if( ExeSmallToBig() == true )
			{
				state = State.WORLD_IN_END;
			}
			break;
		case State.WORLD_IN_END:
			// 配置終了をオンに
			is_appear = true;
			state = State.FIND_MINE;
			break;
		// No transition out of FIND_MINE happens in this method; each update only refills do_wait.
		case State.FIND_MINE:
			do_wait = do_wait_max;
			break;
		case State.AB_MOVE:
			// While heading to the mine, a go-home request or a newly reserved mine cancels the
			// trip. While heading to the entrance, either one makes the character exit the mine
			// instead.
			if( s_state == ServentState.MOVE_TO_MINE)
			{
				// 家に帰る場合
				if (is_go_home == true) {
					GoHome();
					break;
				}
				if( reserve_target_mine_idx != -1)
				{
					state = State.FIND_MINE;
					break;
				}
			}else
			if( s_state == ServentState.MOVE_TO_ENTER)
			{
				// 家に帰る場合
				if (is_go_home == true || reserve_target_mine_idx != -1) {
					ExitMine();
					break;
				}
			}
			
			// A target that has disappeared sends the character back to searching.
			if( target_mine == null)
			{
				state = State.FIND_MINE;
				break;
			}
			
			// 給仕の移動
			if( UpdateMove() == true )
			{
				state = State.AB_MOVE_END;
			}
			break;
		case State.AB_MOVE_END:
			if (is_go_home == true) {
				GoHome();
				break;
			}
			if( target_mine == null)
			{
				state = State.FIND_MINE;
				break;
			}
			
			// まだ終了場所エリアに移動していない場合
			switch( s_state )
			{
			case ServentState.MOVE_TO_MINE:
				state = State.FIND_ENTER;
				break;
			case ServentState.MOVE_TO_ENTER:
				s_state = ServentState.DEPARTURE;
				// Faces the mine's x before working, and seq 0 restarts the work sequence from its
				// first step.
				ChangeDirection( target_mine.GetPos().x );
				seq = 0;
				
				state = State.WORK;
				break;
			}
			break;
		case State.WORK:
			// 作業状態に入った
			UpdateWork();
			break;
		case State.GO_HOME:
			if( UpdateMove() == true )
			{
				state = State.GO_HOME_END;
			}
			// Dust is spawned on every update of the walk home, including the last one.
			MakePlayDustEffect();
			break;
		case State.GO_HOME_END:
			InitExeScale();
			
			state = State.WORLD_OUT;
			break;
		case State.WORK_END:
			break;
		case State.EXIT_MINE:
			// 給仕の移動
			if( UpdateMove() == true )
			{
				state = State.EXIT_MINE_END;
			}
			break;
		case State.EXIT_MINE_END:
			if (is_go_home == true) {
				GoHome();
				break;
			}
			state = State.FIND_MINE;
			break;
		case State.WORLD_OUT:
			if( ExeBigToSmall() == true )
			{
				state = State.WORLD_OUT_END;
			}
			break;
		case State.WORLD_OUT_END:
			state = State.DESTROY;
			break;
		case State.DESTROY:
			break;
		case State.WAIT:
			break;
		}
	}

	private void UpdateWork()
	{
		switch( seq )
		{
		case 0:
			//施設改善によるセット可能資材数(一個立てる前に毎回置く)
			imp_mines_idx =	MineManager.MakeImprovementArray(target_mine_idx,(int)GetMstWorkSpeed());

			// The delay counts updates as 30*(9-stamina). With stamina 5 it is 120, so step 1
			// decrements on 121 calls and acts on the next one. With stamina 9 it acts on the
			// second call.
			do_wait_max = 30.0f * (9.0f - GetMstStamina());
			do_wait = do_wait_max;
			AnimationPlay(AnimationType.ATTACK);
			seq++;
			break;
		case 1:
			if(do_wait < 0){
				// 資材の出現
				ServentChara mainManager = TemotteManager.FindServentCharaFromIndex(0);
				
				// Without a character at index 0 nothing is spawned. The step retries on the next
				// update with do_wait already below zero.
				if (mainManager == null) {
					break;
				}

				for (int i = 0; i < imp_mines_idx.Length; i++) {
					if (imp_mines_idx[i] != -1) {
						MineObject mine = MineManager.FindMineObject(imp_mines_idx[i]);
						if (mine == null) {
							// A missing mine is created, locked and put straight into
							// CHANGE_OUT_END, so step 2 treats it as already swapped out. An
							// existing mine instead starts its swap-out with the chosen attribute.
							mine = MineManager.MakeMine(GetMineAttribute(), imp_mines_idx[i], false);
							mine.ChangeLock();
							//いきなりCHANGE_OUT_ENDになるのはやばい
							mine.SetState (MineObject.State.CHANGE_OUT_END);
						}else{
							mine.ChangeOutStart ( GetMineAttribute() );
						}
					}
				}
				
				AnimationPlay(AnimationType.WAIT);
				seq++;
			}else{
				do_wait--;
			}
			break;
		case 2:
			for (int i = 0; i < imp_mines_idx.Length; i++) {
				if (imp_mines_idx[i] != -1) {
					MineObject mine = MineManager.FindMineObject(imp_mines_idx[i]);
					if (mine == null) {
						continue;
					}
					// Any listed mine not yet at CHANGE_OUT_END ends this update early, so step 2
					// repeats until all are done. Mines that can no longer be found are ignored.
					if (mine.GetState() != MineObject.State.CHANGE_OUT_END) {
						return;
					}
				}
			}
			
			// Same delay formula as step 0, now using the recovery value.
			do_wait_max = 30.0f * (9.0f - GetMstRecovery());
			do_wait = do_wait_max;
			AnimationPlay(AnimationType.ATTACK);
			
			seq++;
			break;
		case 3:
			if(do_wait < 0){
				for (int i = 0; i < imp_mines_idx.Length; i++) {
					if (imp_mines_idx[i] != -1) {
						MineObject mine = MineManager.FindMineObject(imp_mines_idx[i]);
						if (mine == null) {
							continue;
						}
						mine.ChangeInStart();
					}
				}
				
				AnimationPlay(AnimationType.WAIT);
				seq++;
			}else{
				do_wait--;
			}
			break;
		case 4:
			for (int i = 0; i < imp_mines_idx.Length; i++) {
				if (imp_mines_idx[i] != -1) {
					MineObject mine = MineManager.FindMineObject(imp_mines_idx[i]);
					if (mine == null) {
						continue;
					}
					// Waits in the same way for CHANGE_IN_END before clearing the shared change
					// list and leaving the mine.
					if (mine.GetState() != MineObject.State.CHANGE_IN_END) {
						return;
					}
				}
			}
			// 使用終了リストのクリア
			MineManager.ChangeMineIdxListClear ();
			// 次の時に確認する必要があるので初期化
			imp_mines_idx = new int[16];
			for (int i = 0; i < 16; i++) {
				imp_mines_idx[i] = -1;
			}
			// ExitMine takes over movement, and seq 0 lets the next WORK entry start a fresh
			// cycle.
			ExitMine();
			
			seq = 0;
			break;
		}
	}
	#endregion

	#region グローバル変数取得関数


	/// <summary>
	/// Takes the first attribute from 1 to 5 among characters 0 to 3; characters with no attribute
	/// are skipped. Empty slots are skipped too.
	/// </summary>
	public int GetMineAttribute() {
		// 置く前に、店長番頭が居るかどうか探して、番頭の属性を取得
		for (int i = 0; i < 4; i++) {
			// Index 0 is checked first, so attribute 0 at index 0 and 3 at index 1 gives 3. If no
			// character qualifies, the integer Random.Range(1, 6) excludes 6 and yields 1 to 5.
			ServentChara serv = TemotteManager.FindServentCharaFromIndex (i);
			// 属性を持つ場合にはその属性を使う
			if (serv != null && serv.GetAttribute() > 0 && serv.GetAttribute() < 6) {
				return serv.GetAttribute();
			}
		}

		// なかったらランダム
		return UnityEngine.Random.Range (1, 6);
	}

	#endregion

}

/*
 * Drives a character's per-update state machine together with its fever balloon. Init reads the
 * remaining recovery seconds and builds a FEVER, SHOW_AD or GAGE balloon wired to BalloonButton.
 * While idle, UpdateState keeps the balloon in step with that countdown. It also steps through the
 * appearing, working and leaving states, and after work it picks SHOW_AD or GAGE from
 * usr_player.cont_ad. Tapping FEVER starts work by restarting the managers and setting a new
 * recovery time, while tapping SHOW_AD sets cont_ad and switches to FEVER.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// クレーンの移動とか作品の取り出しを行うクラス
/// </summary>
public class CraneChara : ServentChara
{
	private const float DEFAULT_OFFSET_Y = -60f;

	// フィーバー時間
	private DateTime fever_time;
	private int fever_sec;

	#region 初期化処理関数

	public override void Init(int i_id, int i_idx, RectTransform i_home_rt, DataBase.UsrPlayer i_player, bool is_make_balloon = false, bool i_is_use_ui_only = false)
	{
		// The balloon flag is passed as false so the base class builds none; this class makes its
		// own balloon below, with a type chosen from the recovery countdown.
		base.Init(i_id, i_idx, i_home_rt, i_player, false, i_is_use_ui_only);

		// タイムの判定取得
		fever_sec = SE.Utility.TemotteRecovery.leftPlayerRecovery(usr_player);
		SetFeverTime(DateTime.Now.AddSeconds(fever_sec));

		if (is_make_balloon == true) {
			balloon = new Balloon();
			// No seconds left means FEVER. Otherwise cont_ad 0 gives SHOW_AD and any other value
			// gives GAGE.
			if (fever_sec <= 0) {
				balloon.Make(rt, Balloon.BalloonType.FEVER);
			}
			else {
				if (usr_player.cont_ad == 0) {
					balloon.Make(rt, Balloon.BalloonType.SHOW_AD);
				}else{
					balloon.Make(rt, Balloon.BalloonType.GAGE);
				}
			}
			balloon.SetPanelButtonListener(BalloonButton);
		}
	}

	// フィーバー確認時刻の作成
	public void SetFeverTime(DateTime time)
	{
		fever_time = time;
	}
	
	/// <summary>
	/// 全パラメータ削除
	/// </summary>
	public override void Release()
	{
		if(balloon != null)
		{
			balloon.Destroy();
			balloon = null;
		}

		base.Release();
	}

	#endregion

	#region 更新関数

	// 状態別更新
	public override void UpdateState()
	{
		if(is_exe_stop == true)
		{
			return;
		}

		// Going home hides the balloon and starts shrinking out. InitExeScale resets the scale
		// animation before WORLD_OUT runs ExeBigToSmall.
		if(is_go_home == true)
		{
			balloon.Hide();
			state = State.WORLD_OUT;
			InitExeScale();
			is_go_home = false;
		}

		// タイムの判定取得
		fever_sec = SE.Utility.TemotteRecovery.leftPlayerRecovery(usr_player);

		// 状態に応じた吹き出しの設定
		if (balloon != null &&
		    state != State.WORK && state != State.WORK_END) 
		{
			switch(balloon.GetBalloonType()) {
			case Balloon.BalloonType.FEVER:
				break;
			case Balloon.BalloonType.SHOW_AD:
			case Balloon.BalloonType.GAGE:
				// 作業していない場合
				if (state != State.WORK && state != State.WORK_END) {
					// 回収時間が経過した時にはフィーバーボタンを表示
					if (fever_sec <= 0) {
						// Once the countdown is over, cont_ad is reset to 0 and saved, so the next
						// work cycle offers SHOW_AD again.
						usr_player.cont_ad = 0;
						UserParameter.Instance.SetPlayer(usr_player);
						// フィーバーアイコンに変更
						balloon.ChangeType(Balloon.BalloonType.FEVER);
					}else{
						//残り時間の更新
						if (balloon.GetBalloonType() == Balloon.BalloonType.GAGE) {
							balloon.UpdateTime(fever_sec);
						}
					}
					AnimationPlay(AnimationType.TIRED);
				}
				break;
			}
		}
		
		Vector2 pos;
		
		switch( state )
		{
		case State.NONE:
			break;
		case State.IMAGE_READY:
			// Stays in IMAGE_READY until a sprite with a texture is loaded, then sizes the rect to
			// the texture's pixel size.
			if( img == null ){ break; }
			if( img.sprite == null ){ break; }
			if( img.sprite.texture == null ){ break; }
			
			// サイズの設定
			Vector2 scale = new Vector2(img.sprite.texture.width,	img.sprite.texture.height );
			rt.sizeDelta = scale;
			if (fever_sec <= 0) {
				AnimationPlay(AnimationType.WAIT);
			}else{
				AnimationPlay(AnimationType.TIRED);
			}
			
			state = State.INIT;
			break;
		case State.INIT:
			pos = rt.anchoredPosition;
			
			// Applied only once, because INIT moves straight on to INIT_END. The character ends up
			// 60 units lower.
			pos.y += DEFAULT_OFFSET_Y;
			
			rt.anchoredPosition = pos;
			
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
			// 吹き出しがある場合には表示
			if( balloon != null ){ balloon.Show(); }
			state = State.WAIT;
			break;
		case State.WORK:
			// アニメーションの終了を待って、作品出現、お客様の登場
			if( IsAnimationEnd( AnimationType.ATTACK ) == true )
			{
				#region 作品の出現
				// お客様/作品停止
				TemotteManager.ExeStop();
				
				// バスケットの移動開始
				SceneMain.CraneBasketOutStart( GetMstWorkSpeed() );
				#endregion
				
				state = State.WORK_END;
			}
			break;
		case State.WORK_END:
	
			// 残り時間の更新
			balloon.UpdateTime(fever_sec);
	
			#region 作業時間に応じてアイコン変更
			// ChangeType hides the balloon, and it was not visible during work, so the Show below
			// is needed to display it.
			if (usr_player.cont_ad == 0) {
				balloon.ChangeType(Balloon.BalloonType.SHOW_AD);
			}else{
				balloon.ChangeType(Balloon.BalloonType.GAGE);
			}
			#endregion
	
			// 待機アニメーションに
			AnimationPlay(AnimationType.TIRED);
			// 吹き出しの表示
			balloon.Show();

			state = State.WAIT;
			break;
		case State.FIND_MINE:
			AnimationPlay(AnimationType.WAIT);
			state = State.WAIT;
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
		// Reached after a SHOW_AD tap, which hid the balloon. It is shown again on the next update
		// with its FEVER look.
		case State.BALLOON_TAP_WAIT:
			balloon.Show();
			state = State.WAIT;
			break;
		}
	}

	public override void Appear()
	{
		img.enabled = true;

		// ホーム地点に登録
		rt.localPosition = home_rt.localPosition;

		// 大きさを変更しておく
		rt.localScale = Vector2.zero;
		// Starting from zero scale lets WORLD_IN grow the character with ExeSmallToBig.
		InitExeScale();

		state = State.WORLD_IN;
		AnimationPlay(AnimationType.WALK );
		
		// 少し上方移動
		Vector2 pos = home_rt.anchoredPosition;
		pos.y += 40;
		rt.anchoredPosition = pos;

		// フィーバー中にはフィーバーアニメの再生

		if (fever_sec <= 0) {
			AnimationPlay(AnimationType.WAIT);
		}else{
			AnimationPlay(AnimationType.TIRED);
		}
	}

	private void BalloonButton() {
		// 現在の吹き出しによって変更
		switch(balloon.GetBalloonType()) {
		case Balloon.BalloonType.FEVER:
			// 何かタップできた時は起動
			if (state == State.WAIT) {
				// マップを削除
				SceneMain.GetInstance().MainGameStop();
				
				// 資材の再起動
				MaterialManager.ExeStart();
				TemotteManager.ExeStart();
				
				// タイム確認時刻の保存
				usr_player.temo_recovery_date_ = DateTime.Now.AddSeconds(GetMstMoveSpeed());
				usr_player.temo_recovery_date = usr_player.temo_recovery_date_.ToString("G");
				
				// 吹き出しの非表示
				balloon.Hide();
				
				AnimationPlay(AnimationType.ATTACK);
				state = State.WORK;
			}
			break;
		case Balloon.BalloonType.SHOW_AD:
			// 回収時間を減らす
			usr_player.temo_recovery_date_ = new DateTime(2016,1,1,0,0,0);
			usr_player.temo_recovery_date = usr_player.temo_recovery_date_.ToString("G");
			usr_player.cont_ad = 1;
			UserParameter.Instance.SetPlayer(usr_player);

			// フィーバーアイコンに変更
			balloon.ChangeType(Balloon.BalloonType.FEVER);
			// ChangeType may show a visible balloon again, so Hide follows. BALLOON_TAP_WAIT then
			// shows it on the next update.
			balloon.Hide();
			AnimationPlay(AnimationType.WAIT);
			state = State.BALLOON_TAP_WAIT;
			break;
		case Balloon.BalloonType.GAGE:
			// Do nothing
			break;
		}
	}


	#endregion

	#region グローバル変数取得関数
	/// <summary>
	/// 初期化時のアニメーションタイプ
	/// </summary>
	/// <returns>アニメーションタイプ</returns>
	public override AnimationType GetInitAnimationType()
	{
		return AnimationType.WAIT;
	}
	#endregion
}

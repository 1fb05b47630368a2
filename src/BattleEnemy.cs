/*
 * Runs one enemy unit as a frame-by-frame state machine, with each *Update override handling one
 * state through the shared seq counter. A state hands off by calling Wait, Go, AttackWait,
 * BattleEnd, KnockBack, Die or Death. Init must run first, because every stat getter reads
 * mst_enemy. HP, attack, defence, speed and attack rate come from that master record, except in
 * debug mode, where the enemy whose idx matches the debug-controlled index uses the debug values
 * instead. The enemy drops in from above, walks left and strikes its battle target. Damage it
 * takes is its target's attack, reduced by its own defence unless their attributes match.
 */
using UnityEngine;
using UnityEngine.UI;


public class BattleEnemy : BattleCharaBase
{
	// テコテコ用の定数
	private const float TEMOTTE_MIN_SPEED				= 0.1f;		// 移動スピード最小値
	private const float TEMOTTE_MAX_SPEED				= 50f;		// 移動スピード最大値
	/// <summary>
	/// Width of the allowed speed range, 49.9, which GetSpeed uses to rescale master speeds.
	/// </summary>
	private const float TEMOTTE_DIST_SPEED				= TEMOTTE_MAX_SPEED - TEMOTTE_MIN_SPEED;

	/// <summary>
	/// Read by Init, every stat getter, AttackWaitUpdate and the animator path, so it must be set
	/// before any of them run.
	/// </summary>
	private DataBase.MstEnemy	mst_enemy;		// マスターデータ
	private int					wave_no;		// 出撃Wave番号

	public BattleEnemy()
	{
	}

	// 初期化
	public void
	Init(
		RectTransform		i_rt,				// 自身のTransform
		RectTransform		i_hp_gage_rt,		// HPゲージのTransform
		RectTransform[]		i_attack_effect_rt,	// 攻撃エフェクトのTransform
		RectTransform		i_attribute_rt,		// 属性マークのTransform
		DataBase.MstEnemy	i_mst_enemy,		// マスターデータ
		int					i_wave_no,			// 出撃Wave番号
		int					i_idx,				// インデックス番号
		int					i_line_idx,			// 出現レーン番号
		int					i_inner_line_idx,	// 出現レーン番号（対象有効レーンだけで指定する）
		Vector2				i_pos				// 座標
	)
	{
		// Assigned before base.Init, because that call reads img_id and attribute from this
		// record.
		this.mst_enemy			= i_mst_enemy;
		this.wave_no			= i_wave_no;

		base.Init(
			i_rt,
			i_hp_gage_rt,
			i_attack_effect_rt,
			i_attribute_rt,
			this.mst_enemy.img_id,
			i_idx,
			this.mst_enemy.attribute,
			i_line_idx,
			i_inner_line_idx,
			i_pos
		);

		this.id					= this.mst_enemy.enemy_id;
		SetHp(this.mst_enemy.hp);

		// デバッグ用
		if(SceneDefence.IsDebug() == true							&&
			SceneDefence.debug_ctrl_st.use_debug == true			&&
			this.idx == SceneDefence.debug_ctrl_st.enemy.ctrl_idx	){
			// Runs after the master HP is set, so the debug value replaces it, and the gauge below
			// is created from the replaced value.
			SetHp(SceneDefence.debug_ctrl_st.enemy.ini_hp);
		}

		// 向き
		// エネミーは左に進んでいくので、一時的に左を向かせている
		ChangeDirection(rt.anchoredPosition.x - 1.0f);

		// HPゲージ制御初期化
		this.hp_gage = new HpGage();
		// GetHp is read only after any debug override, so the gauge starts from the HP actually in
		// use.
		this.hp_gage.Init(i_hp_gage_rt, GetHp());
		this.hp_gage.SetOffsetPos(new Vector2(0.0f, 128.0f));

		// エフェクトの種類
		this.attack_effect_type	= AttackEffect.EffectType.ENEMY_SLASH;
	}
	//-------------------------------------------------------------
	// バトルキャラ破棄
	public override void
	Release()
	{
		base.Release();
	}
	//-------------------------------------------------------------
	// 更新
	public override void
	Update()
	{
		// While locked, base.Update is skipped, so no state hook runs and the unit stays frozen in
		// place.
		if(this.is_exe_lock == true){
			return;
		}

		base.Update();
	}
	//-------------------------------------------------------------
	// 更新前処理
	protected override void
	BeforeUpdate()
	{
		base.BeforeUpdate();
	}
	//-------------------------------------------------------------
	// 待機中処理
	protected override void
	WaitUpdate()
	{
	}
	//-------------------------------------------------------------
	// 入場演出処理
	protected override void
	AppearUpdate()
	{
		switch(this.seq){
			case 0:
				// Each ChangeDirection call in this class passes a point 1 unit left of the
				// current x, which turns the unit to face left.
				SetPos(this.start_pos);
				// エネミーは左に進んでいくので、一時的に左を向かせている
				ChangeDirection(pos.x - 1.0f);
				// アニメ
				AnimationPlay(AnimationType.WAIT);

				// 表示
				Visible(true);
				attribute_mark.SetVisible(true);

				// テコテコ用開始位置に画像を移動させる
				this.image.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 1000f);
				// The image starts 1000 units above the unit's anchor, and case 1 lowers it by
				// TEMOTTE_MAX_SPEED (50) each frame. It reaches 0 after 20 frames.
				this.seq++;
				break;
			case 1:
				// テコテコ用の移動を行う
				this.image.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, this.image.GetComponent<RectTransform>().anchoredPosition.y - TEMOTTE_MAX_SPEED);
				// Snapping to zero keeps any overshoot from leaving the image below its anchor.
				if (this.image.GetComponent<RectTransform>().anchoredPosition.y <= 0.0f) {
					// 位置を戻して移動終了
					this.image.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
					this.seq = 99;
				}
				// 位置調整
				SetPos(this.start_pos);
				break;
			case 99:
				// Set before Wait and Go so the appear step counts as finished once the unit
				// starts moving.
				is_appear = true;

				// 待機して進む
				Wait();
				Go();
				break;
		}
	}
	//-------------------------------------------------------------
	// 移動
	protected override void
	GoUpdate()
	{
		switch(this.seq){
			case 0:
				AnimationPlay(AnimationType.WALK);
				// エネミーは左に進んでいくので、一時的に左を向かせている
				ChangeDirection(rt.anchoredPosition.x - 1.0f);
				seq++;
				break;
			case 1:
				// エネミーは左に移動
				pos.x -= GetSpeed();
				SetPos(pos);
				break;
		}
	}
	//-------------------------------------------------------------
	// 陣地到着
	protected override void
	HomeUpdate()
	{
	}
	//-------------------------------------------------------------
	// レーン移動開始処理
	protected override void
	LineChangeUpdate()
	{
	}
	//-------------------------------------------------------------
	// バトル開始
	protected override void
	BattleStartUpdate()
	{
		switch(this.seq){
			case 0:
				AnimationPlay(AnimationType.WAIT);
				// エネミーは左に進んでいくので、一時的に左を向かせている
				ChangeDirection(rt.anchoredPosition.x - 1.0f);
				this.seq++;
				break;
			case 1:
				break;
		}
	}
	//-------------------------------------------------------------
	// 攻撃
	protected override void
	AttackUpdate()
	{
		switch(this.seq){
			case 0:
				AnimationPlay(AnimationType.WAIT);
				// エネミーは左に進んでいくので、一時的に左を向かせている
				ChangeDirection(rt.anchoredPosition.x - 1.0f);

				// 攻撃エフェクト
				this.attack_effect_back.Play(AttackEffect.EffectType.DARK_FLASH, GetPos() + new Vector2(0.0f, 64.0f));

				// Reset here so case 1 counts frames from the moment the attack starts.
				this.frame_cnt	= 0;
				this.seq++;
				break;
			case 1:
				// 攻撃エフェクト表示のタイミングを調整
				if(this.frame_cnt <= 3) {
					// アニメ
					AnimationPlay(AnimationType.ATTACK);

					// 攻撃エフェクト
					this.attack_effect.Play(this.attack_effect_type, this.battle_target.GetPos() + new Vector2(0.0f, 64.0f));
					this.seq++;
				}

				this.frame_cnt++;
				break;
			case 2:
				// 攻撃終了
				if(IsAnimationEnd(AnimationType.ATTACK) == true &&
					this.attack_effect.IsAnimationEnd(this.attack_effect_type) == true){

					// 攻撃エフェクト
					this.attack_effect.Stop();

					// ダメージ処理
					GetBattleTarget().Damage();
					this.seq = 99;
				}
				break;
			case 99:
				AttackWait();
				break;
		}
	}


	//-------------------------------------------------------------
	// 攻撃後待機
	protected override void
	AttackWaitUpdate()
	{
		// Type 0 idles for 5 frames, counting seq 0 to 4, before BattleEnd. Type 1 plays the walk
		// animation, then steps 32 units left on each of 4 frames, 128 in all, before BattleEnd.
		// Any other type leaves seq untouched.
		switch(this.mst_enemy.move_type){
			case 0:
				// 左右移動なし
				if (this.seq < 5) {
					this.seq++;
				} else {
					// アニメ
					AnimationPlay(AnimationType.WAIT);

					// バトル終了
					BattleEnd();
				}
				break;
			case 1:
				// 左右移動あり
				if (this.seq == 0) {
					// アニメ
					AnimationPlay(AnimationType.WALK);
					this.seq++;
				} else if (this.seq <= 4) {
					// 軽く前進
					SetPos(GetPos() + new Vector2(-32.0f, 0.0f));
					this.seq++;
				} else {
					// バトル終了
					BattleEnd();
				}
				break;
		}
	}
	//-------------------------------------------------------------
	// ダメージ
	protected override void
	DamageUpdate()
	{
		switch(this.seq){
			case 0:
				this.seq++;
				break;
			case 1:
				float attack;
				// A matching attribute takes the target's attack in full, ignoring defence.
				// Otherwise defence is subtracted. For example, attack 30 against defence 10 gives
				// 20 with different attributes and 30 with the same one.
				if(GetAttribute() == this.battle_target.GetAttribute()){
					attack	= this.battle_target.GetAttack();
				}else{
					attack	= (this.battle_target.GetAttack() - GetDefence());
				}
				// Defence above attack would give negative damage and heal the unit, so it is
				// floored at 0.
				if(attack <= 0.0f){
					attack	= 0.0f;
				}

				hp = hp - attack;
				// HP is clamped at 0. KnockBackUpdate later checks hp <= 0 to choose between Die
				// and BattleEnd.
				if(hp <= 0.0f){
					hp = 0.0f;

					//Enemy撃破
                    // キャラクターの攻撃SE（対象範囲）
                    SoundManager.Instance.playVOICE(0, (SoundManager.Instance.GetVoiceClipId(this.battle_target.GetId())+5), 0);
                    // エネミー撃破（対象範囲）
                    SoundManager.Instance.playSE(SoundDefine.SE_BATTLE_FINAL_ATTACK);
				} else {
					// ダメージSE
					SoundManager.Instance.playSE(SoundDefine.SE_BATTLE_ATTACK);
				}

				this.seq = 99;

				if(SceneDefence.IsDebug() == true && GetIdx() == 0){
					SceneDefence.DebugAddText(string.Format("Damage : hp {0} → {1} ", (hp + 1.0f), hp));
				}
				break;
			case 99:
				// ダメージ吹っ飛び状態へ
				AnimationPlay(AnimationType.WAIT);
				KnockBack();
				break;
		}
	}
	//-------------------------------------------------------------
	// ダメージ中吹っ飛び処理
	protected override void
	KnockBackUpdate()
	{
		//攻撃エフェクト表示位置補正
		if (attack_effect != null){
			// Each frame the effect is moved to 64 units above the unit, so the hit effect follows
			// it while it is pushed back.
			attack_effect.SetPos(GetPos() + new Vector2(0.0f, 64.0f));
		}
		switch(this.seq){
			case 0:
				// アニメ
				AnimationPlay(AnimationType.TIRED);
				// エフェクト
				attack_effect.Play(AttackEffect.EffectType.HIT, rt.anchoredPosition + new Vector2(0.0f, 64.0f));
				this.seq++;
				break;
			case 1:
				// エネミーは右にノックバック
				this.pos.x	+= 12.8f;
				// One 12.8-unit step is added, then the check moves on. Case 2 then sets the final
				// spot.
				if(this.pos.x < this.knock_back_start_pos.x + 128.0f){
					this.seq++;
				}else{
					SetPos(this.pos);
				}
				break;
			case 2:
				// 位置固定
				this.pos.x = this.knock_back_start_pos.x + 128.0f;
				this.pos.y = this.knock_back_start_pos.y;
				SetPos(this.pos);
				this.seq++;
				break;
			case 3:
				// アニメーションが終わるの待つ
				if(IsAnimationEnd(AnimationType.TIRED) == true){
					this.seq++;
					this.frame_cnt = 0;
				}
				break;
			case 4:
				// なんかwait入れないと動きがおかしくなる
				if(this.frame_cnt >= 6.0f){
					this.seq = 99;
				}
				this.frame_cnt++;
				break;
			case 99:
				// バトル終了
				if(this.hp <= 0.0f){
					// 死亡
					Die();
				}else{
					BattleEnd();
				}
				break;
		}
	}
	//-------------------------------------------------------------
	// バトル終了演出
	protected override void
	BattleEndUpdate()
	{
		switch(this.seq){
			case 0:
				AnimationPlay(AnimationType.WALK);

				// 行軍再開
				Go();
				break;
		}
	}
	//-------------------------------------------------------------
	// 死亡演出
	protected override void
	DieUpdate()
	{
		switch(this.seq){
			case 0:
				// Case 1 then polls IsScaleAnimation until this animation stops. After one more
				// frame, Death is called.
				StartScaleAnimation(0.0f, 0.05f);
				this.seq++;
				break;
			case 1:
				if(IsScaleAnimation() == false){
					this.seq++;
				}
				break;
			case 2:
				this.seq = 99;
				break;

			case 99:
				Death();
				break;
		}
	}
	//-------------------------------------------------------------
	// 帰陣
	protected override void
	LeaveUpdate()
	{
	}


	//-------------------------------------------------------------
	// 更新後処理
	protected override void
	AfterUpdate()
	{
		base.AfterUpdate();
	}

	// HPを取得.
	public override float GetHp()
	{
		return this.hp;
	}
	//-------------------------------------------------------------
	// 攻撃力を取得
	public override float GetAttack()
	{
		// The debug value is used only when debug mode is on, use_debug is set and this unit's idx
		// equals the debug-controlled index. The other stat getters use the same test.
		if(SceneDefence.IsDebug() == true							&&
			SceneDefence.debug_ctrl_st.use_debug == true			&&
			this.idx == SceneDefence.debug_ctrl_st.enemy.ctrl_idx	){

			return SceneDefence.debug_ctrl_st.enemy.attack;
		}
		return this.mst_enemy.atk;
	}
	//-------------------------------------------------------------
	// 防御力を取得
	public override float GetDefence()
	{
		if(SceneDefence.IsDebug() == true							&&
			SceneDefence.debug_ctrl_st.use_debug == true			&&
			this.idx == SceneDefence.debug_ctrl_st.enemy.ctrl_idx	){

			return SceneDefence.debug_ctrl_st.enemy.defence;
		}
		return this.mst_enemy.def;
	}
	//-------------------------------------------------------------
	// 移動スピードを取得
	public override float GetSpeed(){
		float spd = TEMOTTE_MIN_SPEED;

		if (SceneDefence.IsDebug() == true &&
			SceneDefence.debug_ctrl_st.use_debug == true &&
			this.idx == SceneDefence.debug_ctrl_st.enemy.ctrl_idx) {

			// Debug speed goes through the same scaling and clamping as the master speed below.
			spd = SceneDefence.debug_ctrl_st.enemy.speed * 2.0f * (TEMOTTE_DIST_SPEED / 500.0f);
			// テコテコ用に50f～0.1fの表記にする
			if (spd < TEMOTTE_MIN_SPEED) {
				spd = TEMOTTE_MIN_SPEED;
			}
			if (TEMOTTE_MAX_SPEED < spd) {
				spd = TEMOTTE_MAX_SPEED;
			}
			return spd;
		}
		// The master speed is multiplied by 2 × 49.9 / 500 = 0.1996, then clamped to 0.1–50. For
		// example, 100 becomes 19.96, 0 rises to 0.1, and 300 (59.88) is capped at 50.
		spd = this.mst_enemy.spd * 2.0f * (TEMOTTE_DIST_SPEED / 500.0f);
		// テコテコ用に50f～0.1fの表記にする
		if (spd < TEMOTTE_MIN_SPEED) {
			spd = TEMOTTE_MIN_SPEED;
		}
		if (TEMOTTE_MAX_SPEED < spd) {
			spd = TEMOTTE_MAX_SPEED;
		}
		return spd;
	}
	//-------------------------------------------------------------
	// 攻撃間隔を取得
	public override float GetAttackRate()
	{
		if(SceneDefence.IsDebug() == true							&&
			SceneDefence.debug_ctrl_st.use_debug == true			&&
			this.idx == SceneDefence.debug_ctrl_st.enemy.ctrl_idx	){

			return SceneDefence.debug_ctrl_st.enemy.attack_rate;
		}
		return this.mst_enemy.rate;
	}
	//-------------------------------------------------------------
	// マスタデータを取得
	public DataBase.MstEnemy GetMasterEnemy()
	{
		return this.mst_enemy;
	}
	//-------------------------------------------------------------
	// 出撃Wave番号を取得
	public int GetWaveNo()
	{
		return this.wave_no;
	}
	//-------------------------------------------------------------
	// アニメパス取得
	protected override string
	GetAnimatorPath()
	{
		// With id 12 and attribute 3, this gives "Animation/Enemy/en0012_03/en0012_03".
		return string.Format(
			"Animation/Enemy/en{0:0000}_{1:00}/en{2:0000}_{3:00}",
			this.id, this.attribute,
			this.id, this.attribute);
	}
	//-------------------------------------------------------------
	// アニメ名取得
	protected override string
	GetAnimationName(AnimationType a_type)
	{
		// Each animation type maps to a one-letter clip name. NONE and any type not listed give an
		// empty string.
		switch(a_type){
			case AnimationType.NONE:
				return string.Empty;
			case AnimationType.WAIT:
				return string.Format("a");
			case AnimationType.WALK:
				return string.Format("b");
			case AnimationType.ATTACK:
				return string.Format("c");
			case AnimationType.TIRED:
				return string.Format("f");
		}
		return string.Empty;
	}
	//-------------------------------------------------------------
	// キー名取得
	public override string GetKeyName()
	{
		return "BattleEnemy";
	}
}

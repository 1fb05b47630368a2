/*
 * Drives one player-side character through the defence battle as a per-state sequencer. Each
 * XxxUpdate override steps a seq counter through numbered cases, moving pos along x or y and
 * playing animations. When a sequence is done, it hands off to the next state by calling methods
 * such as Wait, Attack, KnockBack, Die or Go. Init must be given the user's character record
 * first, because all stats come from forge master rows chosen by that record's levels and adjusted
 * by its offsets. The stats are then turned into speed, attack, defence and HP. In a fight against
 * an enemy, who strikes first is decided by comparing attack rates with a random roll.
 * ReInitServent resets lane, position and HP between battles.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleServent : BattleCharaBase {

    /// <summary>
    /// Lower and upper clamps that GetSpeed applies to every computed per-frame movement along x.
    /// </summary>
    private const float TEMOTTE_MIN_SPEED = 0.1f;    // てもって最低速度
    private const float TEMOTTE_MAX_SPEED = 50f;    // てもって最大速度

    /// <summary>
    /// Fixed per-frame speed used for forced returns in GetSpeed and, through GetMaxSpeed, for the
    /// entrance walk; it is just under the maximum clamp, so it passes through unchanged.
    /// </summary>
    private const float TEMOTTE_DIST_SPEED = 49.9f;    // てもって移動速度（帰還時、挨拶時）

    /// <summary>
    /// Created in Init and released in Release; AppearUpdate uses it without a null check, so Init
    /// must run before the entrance sequence.
    /// </summary>
    private ControlGuide c_guide = null;    // 操作案内 //

    /// <summary>
    /// Frame counter for the blinking phase of DieUpdate, reset to zero when dying begins.
    /// </summary>
    private int die_blink_cnt = 0;    // 瀕死点滅カウンタ //

    /// <summary>
    /// User record whose levels select the forge master rows and whose offsets adjust them in the
    /// GetMst methods; it is set in Init before anything reads it.
    /// </summary>
    private DataBase.UsrPlayer usr_player = null;    // ユーザデータ

    /// <summary>
    /// Lane y captured at Init; LineChangeUpdate overwrites start_pos.y, so ReInitServent restores
    /// it from here.
    /// </summary>
    private float ini_start_pos_y = 0f;    // 初期化時の列位置Y

    // 初期化 //
    public void Init(RectTransform i_rt, RectTransform i_hp_gage_rt, RectTransform i_guide_rt, RectTransform[] i_attack_effect_rt, RectTransform i_attribute_rt, DataBase.UsrPlayer i_usr_player, int i_idx, int i_attribute, int i_line_idx, int i_inner_line_idx, Vector2 i_pos) {
        // Stored before the base Init and ReloadMasterParam, since the base call receives this
        // record's character id and the reload reads its levels and offsets.
        usr_player = i_usr_player;
        ini_start_pos_y = i_pos.y;
        Init(i_rt, i_hp_gage_rt, i_attack_effect_rt, i_attribute_rt, usr_player.character_id, i_idx, i_attribute, i_line_idx, i_inner_line_idx, i_pos);

        // 操作案内生成 //
        c_guide = new ControlGuide();
        c_guide.Init(i_guide_rt);

        // パラメータ再読込
        ReloadMasterParam();

        // When debug mode and the debug panel are both on, only the character whose idx matches
        // the controlled index has its values replaced by panel values. This applies here and in
        // the stat getters below.
        if (SceneDefence.IsDebug() && SceneDefence.debug_ctrl_st.use_debug && idx == SceneDefence.debug_ctrl_st.kenki.ctrl_idx) {
            SetHp(SceneDefence.debug_ctrl_st.kenki.ini_hp);
        }

        // 攻撃用のヒット配置を作る
        MakeHitDots(rt, new Vector2(-48f, 000f), new Vector2(48f, 128f));

        // 体力ゲージ作成
        hp_gage = new HpGage();
        hp_gage.Init(i_hp_gage_rt, GetHp());
        // Places the gauge 128 units up, level with the top of the hit area.
        hp_gage.SetOffsetPos(new Vector2(0, 128f));
    }

    // 解放前処理 //
    public override void Release() {
        // Nulling the guide after release makes Update and GuidePlayActive skip it, and a second
        // Release skips it too.
        if (c_guide != null) {
            c_guide.Release();
            c_guide = null;
        }
        base.Release();
    }

    // 更新 //
    public override void Update() {
        // てもって専用処理排他 //
        if (is_exe_lock == true) {
            return;
        }

        // 基底クラス更新 //
        base.Update();

        // てもって操作案内 //
        if (c_guide != null) {
            c_guide.Update();
            // 案内表示中:現在位置に追従
            if (c_guide.IsPlayEnd() == false) {
                c_guide.SetPos(GetPos() + new Vector2(0, 32f));
            }
        }


    }

    // 事前更新 //
    protected override void BeforeUpdate() {
        base.BeforeUpdate();
    }

    // てもち挨拶中の更新 //
    protected override void AppearUpdate() {
        // Entrance steps: case 0 places the character 300 units left of its slot and starts
        // walking; case 1 walks right until it reaches the slot; case 2 waits for the control
        // guide to finish; case 99 calls Wait.
        switch (seq) {
            case 0:    // てもって挨拶開始
                SetPos(start_pos - new Vector2(300f, 000f));    // 最初に素材が出現してから[て]が出現するまでの間が離れてるっぽくみえるように調整
                ChangeDirection(pos.x + 1f);    // 進行方向を向く
                AnimationPlay(AnimationType.WALK);    // 歩きアニメーションを再生

                // 表示ON //
                Visible(true);
                attribute_mark.SetVisible(true);

                SoundManager.Instance.playVOICE(0, SoundManager.Instance.GetVoiceClipId(id) + 1, 0);    // 挨拶時ボイス再生

                SoundManager.Instance.playSE(SoundDefine.SE_BATTLE_APPEAR);
                seq++;
                break;
            case 1:    // 挨拶中 //
                // Walks at GetMaxSpeed, 49.9 per frame. From 300 units back, six steps leave it
                // 0.6 short, and the seventh overshoots and is snapped to start_pos.x.
                pos.x += GetMaxSpeed();
                MakePlayDustEffect();
                if (start_pos.x <= pos.x) {
                    pos.x = start_pos.x;
                    AnimationPlay(AnimationType.WAIT);    // 待機アニメーションを再生
                    // 操作ガイド //
                    c_guide.SetActive(true);
                    c_guide.SetPos(GetPos() + new Vector2(0, 32f));
                    c_guide.Play();

                    // Set as soon as the slot is reached, before the guide has finished playing.
                    is_appear = true;    // 作成をtrueに

                    seq++;
                }
                SetPos(pos);
                break;
            case 2:    // 挨拶完了後ガイド再生 //
                // Stays in case 2 until the guide reports that playback is over, so Wait is not
                // called while the guide is showing.
                if (c_guide.IsPlayEnd() == true) {
                    seq = 99;
                }
                break;
            case 99:
                Wait();
                break;
        }
    }

    // 進行中更新 //
    protected override void GoUpdate() {
        // Case 1 has no end condition; the walk right repeats every frame until another state is
        // entered.
        switch (seq) {
            case 0:    // 進行開始 //
                AnimationPlay(AnimationType.WALK);    // 歩きアニメーションを再生
                ChangeDirection(rt.anchoredPosition.x + 1f);    // 進行方向を向く
                seq++;
                break;
            case 1:    // 速度分進行 //
                // GetSpeed gives the clamped derived speed, 0.1 to 50 units per frame.
                pos.x += GetSpeed();
                SetPos(pos);
                break;
        }
    }

    // エサを通り過ぎて機械に戻る処理 //
    protected override void HomeUpdate() {
        // The reverse of GoUpdate: walks left at GetSpeed until back at start_pos.x, then waits
        // facing forward again.
        switch (seq) {
            case 0:    // 納品完了後、機械帰還開始 //
                AnimationPlay(AnimationType.WALK);    // 歩きアニメーションを再生
                ChangeDirection(rt.anchoredPosition.x - 1f);    // 帰還方向を向く
                seq++;
                break;
            case 1:    // 納品完了後、機械帰還中 //
                pos.x -= GetSpeed();
                // Snapping to start_pos.x stops the character from ending left of its slot when
                // the last step is longer than the distance left.
                if (pos.x <= start_pos.x) {
                    pos.x = start_pos.x;
                    AnimationPlay(AnimationType.WAIT);    // 待機アニメーションを再生
                    ChangeDirection(rt.anchoredPosition.x + 1f);    // 進行方向を向く
                    seq = 99;
                }
                SetPos(pos);
                break;
            case 99:
                Wait();
                break;
        }
    }

    // 強制帰還更新 //
    protected override void ForceHomeUpdate() {
        // Same walk back as HomeUpdate, but in this state GetSpeed returns the fixed 49.9, dust is
        // spawned every frame, and the arrival animation is a cheer.
        switch (seq) {
            case 0:    // 機械帰還開始 //
                AnimationPlay(AnimationType.WALK);    // 歩きアニメーションを再生
                ChangeDirection(rt.anchoredPosition.x - 1f);    // 帰還方向を向く
                seq++;
                break;
            case 1:    // 機械帰還中 //
                MakePlayDustEffect();
                pos.x -= GetSpeed();
                if (pos.x <= start_pos.x) {
                    pos.x = start_pos.x;
                    AnimationPlay(AnimationType.CHEER);    // 歓声アニメーションを再生  
                    ChangeDirection(rt.anchoredPosition.x + 1f);    // 進行方向を向く
                    seq = 99;
                }
                SetPos(pos);
                break;
            case 99:
                Wait();
                break;
        }
    }

    // 列移動更新 //
    protected override void LineChangeUpdate() {
        // Vertical lane change at 10 units per frame toward new_line_y. Moving to a higher lane
        // index lowers y; any other move raises it; each direction snaps to new_line_y on arrival.
        switch (seq) {
            case 0:    // 列変更開始
                AnimationPlay(AnimationType.WALK);    // 歩きアニメーションを再生
                ChangeDirection(rt.anchoredPosition.x + 1f);    // 進行方向を向く
                seq++;
                break;
            case 1:    // 列変更中
                if (line_idx < new_line_idx) {
                    pos.y -= 10f;
                    if (pos.y <= new_line_y) {
                        pos.y = new_line_y;
                        seq = 99;
                    }
                }
                else {
                    pos.y += 10f;
                    if (pos.y >= new_line_y) {
                        pos.y = new_line_y;
                        seq = 99;
                    }
                }

                SetPos(pos);
                break;
            case 99:    // 列変更完了
                // Lane index and start_pos.y are only updated after arrival, so during the move
                // line_idx still names the old lane.
                line_idx = new_line_idx;    // 結果として、自列が変更される
                start_pos.y = new_line_y;    // 初期化位置の列も変更しておく
                AnimationPlay(AnimationType.WAIT);    // 待機アニメーションを再生
                Wait();
                break;
        }
    }

    // バトル開始演出更新 //
    protected override void BattleStartUpdate() {
        switch (seq) {
            case 0:    // 待機アニメへ切り替えつつ、バトル殴り合い開始演出
                AnimationPlay(AnimationType.WAIT);    // 待機アニメーションを再生
                ChangeDirection(rt.anchoredPosition.x + 1f);    // 進行方向を向く
                seq = 99;
                break;
            case 99:    // バトル殴り合い開始
                if (SceneDefence.IsDebug() && GetIdx() == 0) {
                    SceneDefence.DebugAddText("battle_start");
                }
                // diff_attack_rate is the enemy's attack rate minus this character's, and a roll
                // in 0 to 99 at or above it lets this side strike first. For example, enemy rate
                // 60 against 30 gives diff 30, so this side attacks when the roll is 30 or more. A
                // negative diff always lets it strike first; a diff above 99 never does.
                if (battle_target is BattleEnemy) {
                    BattleEnemy battle_enemy = (BattleEnemy)battle_target;
                    float diff_attack_rate = battle_enemy.GetAttackRate() - GetAttackRate();
                    float ichigo_rand = Random.Range(0.0f, 99.0f);
                    if (diff_attack_rate <= ichigo_rand) {
                        if (SceneDefence.IsDebug() && GetIdx() == 0) {
                            SceneDefence.DebugAddText("Attack : Servent");
                        }
                        Attack();    // 攻撃
                        GetBattleTarget().BattleWait();    // プレイヤー側は戦闘待機
                    }
                    else {
                        if (SceneDefence.IsDebug() && GetIdx() == 0) {
                            SceneDefence.DebugAddText("Attack : Enemy");
                        }
                        // Losing the roll: this character waits and the enemy attacks instead.
                        BattleWait();   // プレイヤー側の攻撃を受けた
                        GetBattleTarget().Attack();    // 攻撃された側が反撃に転ずる
                    }
                }
                else if(battle_target is BattleBoss){
                    // Against a boss this character always strikes, and no counterattack is
                    // started here.
                    BattleBoss battle_boss = (BattleBoss)battle_target;
                    // 召喚では攻撃された側が反撃する処理はない
                    Attack();    // 攻撃
                }
                break;
        }
    }

    // 殴り合い中の攻撃開始演出更新 //
    protected override void AttackUpdate() {
        switch (seq) {
            case 0:    // エフェクトを切り替えて攻撃開始 //
                AnimationPlay(AnimationType.ATTACK);    // 攻撃アニメーションを再生
                ChangeDirection(rt.anchoredPosition.x + 1f);    // 進行方向を向く
                // The effect is centered 64 units above the target's position.
                attack_effect.Play(attack_effect_type, battle_target.GetPos() + new Vector2(0f, 64f));    // 攻撃エフェクトを再生

                frame_cnt = 0;
                seq++;
                break;
            case 1:    // 当たるまでの演出
                // frame_cnt starts at 0, so damage lands on the sixth update of case 1, five
                // frames after the effect starts.
                if (frame_cnt >= 5) {
                    if (battle_target is BattleBoss) {
                        BattleBoss battle_boss = (BattleBoss)battle_target;
                        // Makes this character the boss's target before Damage is called; this
                        // order matters if the boss's damage step reads its target, as
                        // DamageUpdate here does.
                        battle_boss.SetBattleTarget(this);    // 親がアタックされたことを自身にセット
                        battle_boss.Damage();
                    }
                    else {
                        GetBattleTarget().Damage();    // 対象にダメージ
                    }
                    seq++;
                }
                frame_cnt++;
                break;
            case 2:    // エフェクト・アニメ終了を待つ
                // The attack animation and the effect must both finish before the effect is
                // stopped and the character moves on.
                if (IsAnimationEnd(AnimationType.ATTACK) == true && attack_effect.IsAnimationEnd(attack_effect_type) == true) {
                    attack_effect.Stop();
                    seq = 99;
                }
                break;
            case 99:
                AnimationPlay(AnimationType.WAIT);    // 待機アニメーションを再生
                AttackWait();
                break;
        }
    }

    // 攻撃中の待機更新 //
    protected override void AttackWaitUpdate() {
        // 3フレーム待つ //
        if (seq < 3) {
            // seq counts from 0 to 3 over three updates; the fourth update runs the else branch.
            seq++;
        } else {
            AnimationPlay(AnimationType.WAIT);    // 待機アニメーションを再生

            // ボスの時だけ、攻撃された側の演出を想定しない //
            if (battle_target is BattleBoss) {
                // For a boss, BattleEnd is followed by AfterAttackWait, whose update waits and
                // then calls Go; against an enemy only BattleEnd is called.
                BattleEnd();
                AfterAttackWait();
            } else {
                BattleEnd();
            }
        }
    }

    // 攻撃後の待機更新 //
    protected override void AfterAttackWaitUpdate() {
        // Counts seq up to 15 before resuming the advance with Go.
        if (seq < 15) {
            seq++;
        } else {
            Go();
        }
    }

    // ダメージを受けている時の更新 //
    protected override void DamageUpdate() {
        switch (seq) {
            case 0:    // エフェクトを切り替えて被ダメージ開始 //
                AnimationPlay(AnimationType.WAIT);    // 待機アニメーションを再生
                ChangeDirection(rt.anchoredPosition.x + 1f);    // 進行方向を向く
                // The hit effect plays at this character's own position, 64 units up.
                attack_effect.Play(AttackEffect.EffectType.HIT, rt.anchoredPosition + new Vector2(0f, 64f));    // 攻撃エフェクトを再生
                seq++;
                break;
            case 1:    // 当たり演出中 //
                {
                    // Damage is the target's attack minus this character's defence, floored at
                    // zero. For example, attack 20 against defence 15 removes 5 HP, while attack
                    // 10 against 15 removes none. HP is clamped at zero, which KnockBackUpdate
                    // checks later to choose Die.
                    float damage_point = battle_target.GetAttack() - GetDefence();
                    if (damage_point < 0) {
                        damage_point = 0;
                    }
                    hp -= damage_point;
                    if (hp <= 0) {
                        hp = 0;
                    }
                    SoundManager.Instance.playSE(SoundDefine.SE_BATTLE_DAMAGE);    // 効果音再生
                    if (SceneDefence.IsDebug() && GetIdx() == 0) {
                        SceneDefence.DebugAddText(string.Format("Damage : hp {0} → {1} ", hp + 1f, hp));
                    }
                    seq = 99;
                }
                break;
            case 99:    // ダメージ演出へ移行 //
                AnimationPlay(AnimationType.TIRED);    // 疲労アニメーションを再生
                KnockBack();
                break;
        }
    }

    // 殴り合い負けの時の吹き飛び演出更新 //
    protected override void KnockBackUpdate() {
        // Keeps the hit effect following the character while it is knocked back.
        if (attack_effect != null) {
            attack_effect.SetPos(GetPos() + new Vector2(0f, 64f));
        }

        switch (seq) {
            case 0:    // 機械から離れる方向へ吹き飛び
                // Pushed left 12.8 units per frame. The position is only applied while still
                // within 128 units of the knockback start; case 1 then snaps exactly to that
                // 128-unit mark and restores the starting y.
                pos.x -= 12.8f;
                if (pos.x < knock_back_start_pos.x - 128f) {
                    seq++;
                } else {
                    SetPos(pos);
                }
                break;
            case 1:    // 待機
                pos.x = (knock_back_start_pos.x - 128f);
                pos.y = knock_back_start_pos.y;
                SetPos(pos);
                frame_cnt = 0;
                seq++;
                break;
            case 2:    // 待機中 //
                // frame_cnt starts at 0, so this check passes on the seventh update; case 99 then
                // picks Die at zero HP, otherwise BattleEnd.
                if (frame_cnt >= 6f) {
                    seq = 99;
                }
                frame_cnt++;
                break;
            case 99:
                AnimationPlay(AnimationType.WAIT);    // 待機アニメーションを再生
                if (hp <= 0) {
                    Die();
                } else {
                    BattleEnd();
                }
                break;
        }
    }

    // 死亡演出開始前待機更新 //
    protected override void BattleEndUpdate() {

        // The only case is 0 and it does nothing, so the character idles here until another state
        // is set.
        switch (seq) {
            // 待機してて放置 //
            case 0:    // 待機
                break;
        }
    }

    // 死亡演出更新 //
    protected override void DieUpdate() {
        switch (seq) {
            case 0:    // 瀕死アニメーション
                AnimationPlay(AnimationType.TIRED);    // 疲労アニメーションを再生
                Blink(true);
                die_blink_cnt = 0;
                seq++;

                break;
            case 1:    // 点滅しながら待機

                // The counter is checked before it is incremented, so case 1 moves on during the
                // update where it reads 90 (30 times 3).
                if (die_blink_cnt >= 30 * 3) {
                    seq++;
                }
                die_blink_cnt++;

                break;
            case 2:
                // Adds one more frame before case 99 calls Death.
                seq = 99;
                break;
            case 99:    // 力尽きた感じ
                Death();
                break;
        }
    }

    // 撃破されたので、足取り重く去って逝く //
    protected override void LeaveUpdate() {
        switch (seq) {
            case 0:
                AnimationPlay(AnimationType.WALK);    // 歩きアニメーションを再生
                ChangeDirection(rt.anchoredPosition.x + 1f);    // 進行方向を向く
                seq++;
                break;
            case 1:    // 足取り重く左へ消えて逝く
                // Moves 32 units left per frame and sets is_leave once more than 256 units (8
                // steps of 32) left of start_pos.x.
                SetPos(GetPos() + new Vector2(-32f, 0));
                if (GetPos().x < start_pos.x + (-8 * 32f)) {
                    is_leave = true;
                    seq = 99;
                }
                break;
            case 99:
                // Case 99 does nothing, so is_leave stays set for other code to read.
                break;
        }
    }

    // 後始末 //
    protected override void AfterUpdate() {
        base.AfterUpdate();
    }


    // 次のバトル準備 //
    public void ReInitServent() {
        // Returns the character to its initialized state, clears the leave and appear flags, and
        // hides it until its next entrance.
        state = State.INITIALIZED;
        is_leave = false;
        is_appear = false;

        Visible(false);

        // たま初期化 //
        line_idx = idx;
        // Lane index goes back to idx and lane y to the value captured at Init, undoing any line
        // change. HP is refilled from master data, while speed, attack and defence are left as
        // they are.
        start_pos.y = ini_start_pos_y;    // 初期化位置の列も戻しておく
        SetHp(GetMstHp());
    }

    // ユーザてもちデータ取得 //
    public DataBase.UsrPlayer GetUserPlayer() {
        return usr_player;
    }

    // てもちの攻撃力取得（ユーザ設定による変更反映）
    public override float GetAttack() {
        // Outside the debug override, returns the attack stored by ReloadMasterParam, which is the
        // work speed.
        if (SceneDefence.IsDebug() && SceneDefence.debug_ctrl_st.use_debug && idx == SceneDefence.debug_ctrl_st.kenki.ctrl_idx) {
            return SceneDefence.debug_ctrl_st.kenki.attack;
        }
        return attack;
    }

    // てもちの防御力取得（ユーザ設定による変更反映）
    public override float GetDefence() {
        // Same debug override as GetAttack; otherwise returns the defence stored by
        // ReloadMasterParam, which is the stamina.
        if (SceneDefence.IsDebug() && SceneDefence.debug_ctrl_st.use_debug && idx == SceneDefence.debug_ctrl_st.kenki.ctrl_idx) {
            return SceneDefence.debug_ctrl_st.kenki.defence;
        }
        return defence;
    }
    // てもちの移動速度取得（ユーザ設定による変更反映）
    public override float GetSpeed() { //労働速度
        // 対象てもち速度算出前処理 //
        float v = TEMOTTE_MIN_SPEED;
        // Outside forced returns, speed stat times 2 times 0.0998 gives units per frame, clamped
        // to 0.1 to 50. A stat of 100 gives 19.96, a stat of 0 is raised to 0.1, and 300 (59.88)
        // is cut to 50. Forced returns use 49.9 instead.
        if (state == State.FORCE_HOME) {
            // 帰投移動速度 //
            v = TEMOTTE_DIST_SPEED;
        }
        else {
            // For the debug-controlled character, the same formula and clamps are applied to the
            // panel speed, and the method returns early.
            if (SceneDefence.IsDebug() && SceneDefence.debug_ctrl_st.use_debug && idx == SceneDefence.debug_ctrl_st.kenki.ctrl_idx) {
                // てもち速度（移動速度算出） //
                v = SceneDefence.debug_ctrl_st.kenki.speed * 2f * 0.099800006f;

                if (v < TEMOTTE_MIN_SPEED) {
                    v = TEMOTTE_MIN_SPEED;
                }
                if (TEMOTTE_MAX_SPEED < v) {
                    v = TEMOTTE_MAX_SPEED;
                }
                return v;
            }
            else {
                // てもち速度（移動速度算出） //
                v = speed * 2f * 0.099800006f;
            }
        }

        // 対象てもち速度算出 //
        if (v < TEMOTTE_MIN_SPEED) {
            v = TEMOTTE_MIN_SPEED;
        }
        if (TEMOTTE_MAX_SPEED < v) {
            v = TEMOTTE_MAX_SPEED;
        }
        return v;
    }
    /// <summary>
    /// Attack rate is three times the temotte value, or three times the panel's maximum under the
    /// debug override; temotte 20 gives 60. BattleStartUpdate compares it with the enemy's rate.
    /// </summary>
    public override float GetAttackRate() {
        if (SceneDefence.IsDebug() && SceneDefence.debug_ctrl_st.use_debug && idx == SceneDefence.debug_ctrl_st.kenki.ctrl_idx) {
            return SceneDefence.debug_ctrl_st.kenki.temotte_max * 3f;
        }
        return GetMstTemotte() * 3f;
    }

    /// <summary>
    /// TEMOTTE_DIST_SPEED is already under the 50 cap, so this always returns 49.9.
    /// </summary>
    public float GetMaxSpeed() {
        float v = TEMOTTE_DIST_SPEED;
        if (TEMOTTE_MAX_SPEED < v) {
            v = TEMOTTE_MAX_SPEED;
        }
        return v;
    }
    // てもちに関わるパラメータを再算出してセット（有効化）
    public void ReloadMasterParam() {
        // てもち速度設定
        SetSpeed(GetMstMoveSpeed());
        // Attack is filled from work speed, and defence on the next call from stamina.
        SetAttack(GetMstWorkSpeed());    // 労働速度を攻撃力に入れておく

        // てもち防御設定
        SetDefence(GetMstStamina());    // スタミナを防御力へ入れておく

        // てもちマスタから取得したHPをセット
        SetHp(GetMstHp());
    }

    // マスターパラメータから、体力を算出 //
    public float GetMstHp() {
        // パラメータ //
        DataBase.MstCharacter mst = Parameter.Instance.GetCharacter(id);
        // The HP row is looked up with temo_level, the same level GetMstTemotte uses.
        DataBase.MstForgeParam f_mst = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.temo_level);

        // Types at the sixth entry of Define.attrNameTbl read the b_ column. All other types read
        // the normal column, including a type missing from the table (IndexOf gives -1, plus 1 is
        // 0). The other type-based GetMst methods add the user's offset only in that normal
        // branch, while HP takes no offset. With no forge row, the result is 0.
        if (System.Array.IndexOf(Define.attrNameTbl, mst.type) + 1 == 6) {
            // 体力算出 //
            if (f_mst != null) {
                return (f_mst.b_hp);
            }
        }
        else {
            // 体力算出 //
            if (f_mst != null) {
                return (f_mst.hp);
            }
        }
        return 0f;
    }

    // マスターパラメータから、移動速度を算出 //
    public float GetMstMoveSpeed() {
        // パラメータ・フォージ //
        DataBase.MstForgeParam f_mst;
        // 移動速度算出 //
        float result = 0f;
        // Move speed does not branch on type: it is forge move plus the user's move_offset, or 0
        // when move_level has no row.
        f_mst = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.move_level);
        if (f_mst != null) {
            result = (f_mst.move + usr_player.move_offset);
        }
        return result;
    }

    // マスターパラメータから、労働速度を取得 //
    public float GetMstWorkSpeed() {
        // パラメータ //
        DataBase.MstCharacter mst = Parameter.Instance.GetCharacter(id);
        DataBase.MstForgeParam f_mst = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.work_level);

        // 戻り値 //
        float n = 0f;
        // Same type rule as GetMstHp: sixth-entry types take b_work alone, others take work plus
        // work_offset, and 0 without a row.
        if (System.Array.IndexOf(Define.attrNameTbl, mst.type) + 1 == 6) {
            // 労働速度算出 //
            if (f_mst != null) {
                n = (f_mst.b_work);
            }
        }
        else {
            // 労働速度算出 //
            if (f_mst != null) {
                n = (f_mst.work + usr_player.work_offset);
            }
        }
        return n;
    }

    // マスターパラメータから、スタミナを取得 //
    public float GetMstStamina() {
        // パラメータ //
        DataBase.MstCharacter mst = Parameter.Instance.GetCharacter(id);
        DataBase.MstForgeParam f_mst = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.stamina_level);

        // 戻り値 //
        float n = 0f;
        // Same type rule, using stamina_level: b_stamina alone, or stamina plus stamina_offset.
        if (System.Array.IndexOf(Define.attrNameTbl, mst.type) + 1 == 6) {
            // スタミナ算出 //
            if (f_mst != null) {
                n = ((f_mst.b_stamina));
            }
        }
        else {
            // スタミナ算出 //
            if (f_mst != null) {
                n = (f_mst.stamina + usr_player.stamina_offset);
            }
        }
        return n;
    }

    // マスターパラメータから、リカバリーを取得 //
    public float GetMstRecovery() {
        // パラメータ //
        DataBase.MstCharacter mst = Parameter.Instance.GetCharacter(id);
        DataBase.MstForgeParam f_mst = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.recovery_level);

        // 戻り値 //
        float n = 0f;
        // Same type rule, using recovery_level: b_recovery alone, or recovery plus
        // recovery_offset.
        if (System.Array.IndexOf(Define.attrNameTbl, mst.type) + 1 == 6) {
            // リカバリー算出 //
            if (f_mst != null) {
                n = (f_mst.b_recovery);
            }
        }
        else {
            // リカバリー算出 //
            if (f_mst != null) {
                n = (f_mst.recovery + usr_player.recovery_offset);
            }
        }
        return n;
    }

    // マスターパラメータから、てもって値を取得 //
    public float GetMstTemotte() {
        // パラメータ //
        DataBase.MstCharacter mst = Parameter.Instance.GetCharacter(id);
        DataBase.MstForgeParam f_mst = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.temo_level);

        // てもって算出 //
        if (System.Array.IndexOf(Define.attrNameTbl, mst.type) + 1 == 6) {
            if (f_mst != null) {
                return (f_mst.b_temotte);
            }
        }
        else {
            if (f_mst != null) {
                return (f_mst.temotte + usr_player.temo_offset);
            }
        }
        return 0f;
    }

    // 操作ガイド //
    public void GuidePlayActive() {
        // Restarts the control guide on demand, and does nothing once Release has cleared it.
        if (c_guide != null) {
            c_guide.SetActive(true);
            c_guide.Play();
        }
    }

    // animatorファイルのパスを取得-継承先で個別実装して使用する
    // ex) Animation/Temotte/sc0014/sc0014
    protected override string GetAnimatorPath() {
        // {0:0000} pads the id to four digits, so id 7 gives sc0007 in both the folder name and
        // the file name.
        return string.Format("Animation/Temotte/sc{0:0000}/sc{0:0000}", id);
    }

    // アニメーションの名称を取得・継承先で個別に実装して使用する
    protected override string GetAnimationName(AnimationType a_type) {
        // Maps each animation type to a single-letter clip name; NONE and any type not listed give
        // an empty string.
        switch (a_type) {
            case AnimationType.NONE: {
                    return string.Empty;
                }
            case AnimationType.WAIT: {
                    return string.Format("a");
                }
            case AnimationType.WALK: {
                    return string.Format("b");
                }
            case AnimationType.ATTACK: {
                    return string.Format("c");
                }
            case AnimationType.THINK: {
                    return string.Format("d");
                }
            case AnimationType.CHEER: {
                    return string.Format("e");
                }
            case AnimationType.TIRED: {
                    return string.Format("f");
                }
        }

        return string.Empty;
    }

    public override string GetKeyName() {
        // Fixed key that every instance of this class returns.
        return "BattleServent";
    }
}

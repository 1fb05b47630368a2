/*
 * A servant character fetches extra carried characters and delivers them to other servants that
 * have lost some. UpdateState runs a coarse state machine: it sizes the image and walks out of
 * home. It then hands control to UpdateCattleMutilations, a numbered sequence that seq advances by
 * one step per frame. Steps 0–42 move to a fixed point, open a beam and spawn AddTemotte children
 * until the list holds GetMstWorkSpeed items. Steps 100–142 lower those items one by one beside a
 * target servant and turn each into a new TemotteBase. Between runs, the WORK state patrols
 * between x = -1400 and 1400, looking for the nearest servant that needs replenishing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DataBase;

public class ContenaChara : ServentChara
{
    /// <summary>
    /// Used relative to home in Appear, added once to the current position in INIT, and folded into
    /// the height of the refill destination.
    /// </summary>
    const float DEFAULT_OFFSET_Y   = -60f;  // テモッテ配置での補正

    const float BEAM_MAX_HEIGHT     = 320.0f;
    const float BEAM_DEFAULT_HEIGHT = BEAM_MAX_HEIGHT * 0.6125f;

    private RectTransform beam_rt;
    /// <summary>
    /// Carried items in spawn order. Index 0 sits highest in the stack and is delivered last,
    /// because delivery walks from the end of the list.
    /// </summary>
    private List<AddTemotte> add_temo_list = new List<AddTemotte>();
    /// <summary>
    /// Only ever set to 0 here; it shifts every stack slot's height in step 30.
    /// </summary>
    private int link_num;
    /// <summary>
    /// Current step of UpdateCattleMutilations. 0 starts a refill run and 100 starts a delivery
    /// run.
    /// </summary>
    private int seq;
    private AddTemotte work_temo;
    /// <summary>
    /// During delivery it instead counts the items still owed to the target.
    /// </summary>
    private int appear_cnt;             //パンジャールから射出されるテモ数
    /// <summary>
    /// Index in add_temo_list of the item currently moving. It counts up from the old list length
    /// while refilling and down from the last index while delivering.
    /// </summary>
    private int up_start_num;
    private TemotteBase tb;
    /// <summary>
    /// Picked by UpdateFindReplenishment and kept until step 142 clears it. The search only runs
    /// while this is null.
    /// </summary>
    private ServentChara target_servent;
    private Vector2 move_dir; //Unitに向かうベクトル
    /// <summary>
    /// Patrol direction, flipped in WORK at the ±1400 edges.
    /// </summary>
    private bool work_is_left_move;

    public override TemotteBase.AnimationType GetInitAnimationType()
    {
        return TemotteBase.AnimationType.WALK;
    }

    /// <summary>
    /// Init
    /// </summary>
    public override void Init(int i_id, int i_idx, RectTransform i_home_rt, UsrPlayer i_player, bool is_make_balloon = false, bool i_is_use_ui_only = false)
    {
        base.Init(i_id, i_idx, i_home_rt, i_player, is_make_balloon, i_is_use_ui_only);
        MakeBeamObject();
        link_num = 0;
        target_servent = null;
        work_is_left_move = false;
    }

    /// <summary>
    /// The beam and every carried item are destroyed before the base release, and the list is
    /// cleared so no destroyed entries remain in it.
    /// </summary>
    public override void Release()
    {
        if(beam_rt != null){
            UnityEngine.Object.Destroy(beam_rt.gameObject);
            beam_rt = null;
        }
        foreach(AddTemotte temo in add_temo_list){
            UnityEngine.Object.Destroy(temo.rt.gameObject);
        }
        add_temo_list.Clear();

        base.Release();
    }

    public override void UpdateState()
    {
        // Does nothing at all while is_exe_stop is true.
        if(is_exe_stop == true)return;

        switch(state){
        case State.NONE:
            break;
        case State.IMAGE_READY:
            //リソースが読み込み終えたら、画像の大きさを設定する
            if(img == null)break;
            if(img.sprite == null)break;
            if(img.sprite.texture == null)break;

            //スプライトは広い間隔を取って表示しているので編集が必要
            Vector2 size = new Vector2(img.sprite.texture.width , img.sprite.texture.height);
            rt.sizeDelta = size;

            state = State.INIT;
            break;
        case State.INIT:
            //見えないところから出していても気持ち悪いので初期位置も補正
            Vector2 work_anchored;
            work_anchored = rt.anchoredPosition;
            work_anchored.y += DEFAULT_OFFSET_Y;
            rt.anchoredPosition = work_anchored;
            // The player's carried count starts at zero; step 30 updates it as items settle into
            // the stack.
            usr_player.temo_count = 0;
            state = State.INIT_END;
            break;
        case State.INIT_END:
            // Re-set on every frame in INIT_END. The state waits here until other code changes it,
            // as Appear does.
            s_state = ServentState.INITED;
            break;

        //-----------------------
        //巣から出る
        //-----------------------
        case State.WORLD_IN:
            //壁を出る動き
            s_state = ServentState.DEPARTURE;
            // Because && short-circuits, UpdateMove is not called until the grow-in returns true,
            // so the walk to the exit point only starts after scaling ends.
            if(ExeSmallToBig() && UpdateMove()){
                state = State.WORLD_IN_END;
            }
            break;
        case State.WORLD_IN_END:
            // Once outside, it goes straight into a refill run.
            seq = 0;
            state = State.CATTLEMUTILATION;
            break;
        case State.WORK:
            //作業終了により、帰宅
            if(this.is_go_home){
                GoHome();
            }else{
                //テモ数が0の場合は補充作業を行う
                if(add_temo_list.Count <= 0){
                    seq = 0;
                    state = State.CATTLEMUTILATION;
                    break;
                }else if(target_servent != null && add_temo_list.Count < (int)GetMstWorkSpeed()){
                    seq = 0;
                    state = State.CATTLEMUTILATION;
                    break;
                }else{
                    // With no target, it patrols and searches again every frame. With a target,
                    // delivery starts once the horizontal gap is within 100 units, whatever the
                    // vertical gap is.
                    float move_distance_x = UpdateInertiaMove();
                    if(target_servent == null){
                        UpdateFindReplenishment();
                        if(work_is_left_move){
                            if(rt.anchoredPosition.x <= -1400){
                                work_is_left_move = false;
                            }
                        }else{
                            if(rt.anchoredPosition.x >= 1400){
                                work_is_left_move = true;
                            }
                        }
                    }else{
                        if(-100 <= move_distance_x && move_distance_x <= 100){
                            seq = 100;
                            state = State.CATTLEMUTILATION;
                        }
                    }
                    break;
                }
            }
            break;
        case State.WORK_END:
            break;
        case State.GO_HOME:
            //帰宅前の動作
            if(UpdateMove()){
                state = State.GO_HOME_END;
            }
            break;
        case State.GO_HOME_END:
            // WORLD_OUT then runs ExeBigToSmall until it reports done, and WORLD_OUT_END passes to
            // DESTROY on the next frame.
            InitExeScale();
            state = State.WORLD_OUT;
            break;
        case State.WORLD_OUT:
            //フィールドから消える動き
            if(ExeBigToSmall()){
                state = State.WORLD_OUT_END;
            }
            break;
        case State.WORLD_OUT_END:
            state = State.DESTROY;
            break;
        case State.DESTROY:
            break;

        //-----------------------
        //作業ステート
        //-----------------------
        case State.WAIT:
            break;
        
        case State.CATTLEMUTILATION:
            UpdateCattleMutilations();
            break;
        }
    }

    public void UpdateFindReplenishment()
    {
        // Rebuilt from scratch on every call. It scans servant indices 0–3, skips itself and any
        // servant whose param type is not 0, and keeps the servant with lost items at the shortest
        // straight-line distance. On a tie the lower index wins, because the comparison is strict.
        target_servent = null;
        for(int i=0;i<4;i++)
        {
            if(i == this.idx)continue;
            ServentChara target = TemotteManager.FindServentCharaFromIndex(i);
            if(target == null)continue;
            if(target.GetParamType() != 0)continue;
            if(target.GetLostTemotteNum() > 0){
                if(target_servent == null){
                    target_servent = target;
                }else{
                    //現在の移動距離と比較する
                    Vector2 cal = (target_servent.GetPos() - rt.anchoredPosition);
                    float this_old_move_distance = Mathf.Sqrt((cal.x * cal.x) + (cal.y * cal.y));

                    cal = (target.GetPos() - rt.anchoredPosition);
                    float this_move_distance = Mathf.Sqrt((cal.x * cal.x) + (cal.y * cal.y));

                    if(this_old_move_distance > this_move_distance){
                        target_servent = target;
                    }
                }
            }
        }
    }

    public void UpdateCattleMutilations()
    {
        switch(seq){
        // Destination x is fixed at 89. y is home y - 60 + 280, which is 220 above home, the same
        // height Appear walks out to.
        case 0:
            //目的地の設定
            {
                Vector2 target_pos;
                target_pos.x = 89;
                target_pos.y = home_rt.anchoredPosition.y + DEFAULT_OFFSET_Y + 280;
                StartMove(target_pos, 0, 0);
                seq++;
            }
            break;
        case 1:
            if(UpdateMove()){
                ChangeDirection(rt.anchoredPosition.x - 10);
                AnimationPlay(TemotteBase.AnimationType.WAIT);
                seq++;
            }
            break;
        case 2:
            // The spawn count is the shortfall, truncated to int, and the first new item will land
            // at index up_start_num. Example: work speed 3 with 1 item carried gives appear_cnt 2
            // and up_start_num 1.
            appear_cnt = (int)(GetMstWorkSpeed() - add_temo_list.Count);
            up_start_num = add_temo_list.Count;
            seq = 10;
            break;
        case 10:
            StartBeam();
            seq++;
            break;
        case 11:
            // The beam grows 0.05 per frame from zero, taking about 20 frames, and is then clamped
            // to exactly one.
            beam_rt.localScale = new Vector2(beam_rt.localScale.x + 0.05f, beam_rt.localScale.y + 0.05f);
            if(beam_rt.localScale.x >= 1.0f){
                beam_rt.localScale = Vector2.one;
                seq++;
            }
            break;
        case 12:
            seq = 20;
            break;
        case 20:
            // Spawns one item at a time. The next item is only made after the previous one
            // finishes rising in step 30.
            work_temo = MakeAddTemotte();
            seq ++;
            break;
        case 21:
            // AddTemotte reaches INITED on its first Update after Init, so this waits at least one
            // frame before placing the item at home and starting its grow-in.
            if(work_temo.state == AddTemotte.State.INITED){
                work_temo.SetGlobalPos(home_rt.anchoredPosition);
                work_temo.Appear();
                appear_cnt--;
                appear_wait = 20;
                seq ++;
            }
            break;
        case 22:
            seq = 30;
            break;
        case 30:
            // Stack slot y is 84 - (link_num + 45 × index), so with link_num 0, slots 0, 1 and 2
            // land at y 84, 39 and -6, all at x 40 in this character's space. Rise time comes from
            // GetMstStamina through StartUp's frame formula.
            if(add_temo_list[up_start_num].state == AddTemotte.State.APPEAR_END){
                add_temo_list[up_start_num].StartUp(new Vector2(40,(84 - (float)(link_num + (up_start_num * 45)))), GetMstStamina());
            }else if(add_temo_list[up_start_num].state == AddTemotte.State.UP_END){
                add_temo_list[up_start_num].state = AddTemotte.State.WAIT;
                // The player's carried count is set to the list length each time an item settles.
                this.usr_player.temo_count = (short)add_temo_list.Count;
                up_start_num ++;
                if(appear_cnt > 0){
                    seq = 20;
                }else{
                    seq = 40;
                }
            }
            if(beam_rt != null){
                // Moves the beam to the last child slot so it draws over the items added under
                // this character.
                beam_rt.SetSiblingIndex(rt.childCount - 1);
            }
            break;
        case 40:
            // EndBeam snaps the beam to full size, so the shrink in step 41 always starts from
            // one.
            EndBeam();
            seq++;
            break;
        case 41:
            beam_rt.localScale = new Vector2(beam_rt.localScale.x - 0.05f, beam_rt.localScale.y - 0.05f);
            if(beam_rt.localScale.x <= 0f){
                beam_rt.localScale = Vector2.zero;
                seq++;
            }
            break;
        case 42:
            AnimationPlay(TemotteBase.AnimationType.WALK);
            // seq is left as it is; WORK sets it again before the next run.
            state = State.WORK;
            break;

        //パシリント
        case 100:
            // Delivery waits on the target: it is asked to prepare, and the sequence holds at 101
            // until the target reports ADD_TEMOTTE.
            target_servent.RequestAddTemotte();
            seq++;
            break;
        case 101:
            if(target_servent.GetState() == State.ADD_TEMOTTE){
                target_servent.HideBalloon();
                seq++;
            }
            break;
        case 102:
            seq = 110;
            break;
        case 110:
            StartBeam();
            seq++;
            break;
        case 111:
            beam_rt.localScale = new Vector2(beam_rt.localScale.x + 0.05f, beam_rt.localScale.y + 0.05f);
            if(beam_rt.localScale.x >= 1.0f){
                beam_rt.localScale = Vector2.one;
                seq++;
            }
            break;
        case 112:
            AnimationPlay(TemotteBase.AnimationType.WAIT);
            // Delivery starts from the last, lowest item and moves toward index 0, and appear_cnt
            // becomes the number the target has lost. Example: with 3 carried and 2 lost, indices
            // 2 and 1 are delivered and index 0 is kept.
            up_start_num = add_temo_list.Count - 1;
            appear_cnt = target_servent.GetLostTemotteNum();
            seq = 120;
            break;
        case 120:
            // StartDown is called only once, while the item is still WAIT. The sequence then idles
            // until the item reaches CHANGE, one frame after its drop ends.
            if(add_temo_list[up_start_num].state == AddTemotte.State.WAIT){
                Vector2 up_down_pos = rt.anchoredPosition + add_temo_list[up_start_num].GetPos();
                up_down_pos.x = add_temo_list[up_start_num].GetPos().x;
                // The item drops straight down to y -180 in this character's space and keeps its
                // x.
                up_down_pos.y = -180;
                add_temo_list[up_start_num].StartDown(up_down_pos);
                appear_cnt--;
            }else if(add_temo_list[up_start_num].state == AddTemotte.State.CHANGE){
                seq = 130;
            }
            break;
        case 130:
            // The target player's carried count goes up before recovery. If its hp is still 0 or
            // below, the recovery table is rebuilt and recovery is applied again.
            target_servent.GetUsrPlayer().temo_count++;
            SE.Utility.TemotteRecovery.recoveryServent(target_servent.GetUsrPlayer().player_id);
            if(target_servent.GetUsrPlayer().hp <= 0f){
                SE.Utility.TemotteRecovery.makeRecoveryTable();
                SE.Utility.TemotteRecovery.recoveryServent(target_servent.GetUsrPlayer().player_id);
            }

            // The new TemotteBase gets the next index after the target's highest. It spawns at
            // this character's position plus the dropped item's offset, with y fixed at 635.
            tb = TemotteManager.MakeTemotte(false, target_servent.GetAttribute(), (TemotteManager.FindTemotteMaxIndex(target_servent.GetId()) + 1), target_servent, target_servent.GetUsrPlayer(), false);
            Vector2 work_pos = rt.anchoredPosition + add_temo_list[up_start_num].GetPos();
            work_pos.y = 635f; 
            tb.SetPos(work_pos);
            seq++;
            break;
        case 131:
            // Waits until the new character finishes initialising, then shows it at full size and
            // hands it to PARENT_CHASE.
            if(tb.GetState() != TemotteBase.State.INIT_END){
                break;
            }
            tb.GetComponent<RectTransform>().localScale = Vector2.one;
            tb.SetState(TemotteBase.State.PARENT_CHASE);
            // The carried object is destroyed and removed in the same step, so the decremented
            // up_start_num points at the new last item. The run stops when the owed count or the
            // list runs out.
            UnityEngine.Object.Destroy(add_temo_list[up_start_num].gameObject);
            add_temo_list.Remove(add_temo_list[up_start_num]);
            up_start_num--;
            if(appear_cnt <= 0 || add_temo_list.Count <= 0){
                seq = 140;
            }else{
                seq = 120;
            }
            break;
        case 140:
            EndBeam();
            seq++;
            break;
        case 141:
            beam_rt.localScale = new Vector2(beam_rt.localScale.x - 0.05f, beam_rt.localScale.y - 0.05f);
            if(beam_rt.localScale.x <= 0){
                beam_rt.localScale = Vector2.zero;
                seq++;
            }
            break;
        case 142:
            // Releases the target and clears target_servent, so WORK searches again from the next
            // frame.
            target_servent.CompleteAddTemotte();
            target_servent = null;
            AnimationPlay(TemotteBase.AnimationType.WALK);
            state = State.WORK;
            break;
        }
    }

    public override void Appear()
    {
        // Starts 60 units below home at zero scale. The target set below is 220 above home, so
        // WORLD_IN first grows the character and then walks it 280 units up.
        this.img.enabled = true;
        rt.localPosition = home_rt.localPosition;
        rt.localScale = Vector2.zero;
        InitExeScale();
        state = State.WORLD_IN;

        Vector2 anchored = home_rt.anchoredPosition;
        anchored.y += DEFAULT_OFFSET_Y;//見えないところから出していても気持ち悪いので初期位置も補正
        rt.anchoredPosition = anchored;

        //壁を出る地点
        Vector2 target_pos = home_rt.anchoredPosition;
        target_pos.y += 220.0f;
        StartMove(target_pos, 1, 6);

        AnimationPlay(TemotteBase.AnimationType.WALK);
    }

    /// <summary>
    /// ビーム専用オブジェクトを生成し、初期化する
    /// </summary>
    private void MakeBeamObject()
    {
        // The beam is a child of this character, with its pivot at the top centre so scaling
        // stretches it down from its top edge. It stays inactive until the first StartBeam.
        GameObject beam_obj = new GameObject();
        RectTransform beam_rt = beam_obj.AddComponent<RectTransform>();
        Image beam_img = beam_obj.AddComponent<Image>();

        beam_obj.name = "beam";
        Sprite beam_spr = Resources.Load<Sprite>("images/Temotte/sc0029/eff_temo_carry");
        beam_img.sprite = beam_spr;

        beam_rt.SetParent(this.rt, false);
        beam_rt.pivot = new Vector2(0.5f, 1.0f);
        beam_rt.anchoredPosition = new Vector2(35, -34);
        Vector2 work_size = new Vector2(71, BEAM_MAX_HEIGHT);
        beam_rt.sizeDelta = work_size;

        // The local beam_rt hides the field until this assignment.
        this.beam_rt = beam_rt;
        beam_obj.SetActive(false);
    }

    /// <summary>
    /// ビーム開始
    /// </summary>
    private void StartBeam()
    {
        this.beam_rt.gameObject.SetActive(true);
        // Each beam run starts from zero scale. The object is only deactivated at creation, so
        // between runs a zero scale is what hides it.
        this.beam_rt.localScale = Vector2.zero;
    }
    private void EndBeam()
    {
        this.beam_rt.localScale = Vector2.one;
    }

    private AddTemotte MakeAddTemotte()
    {
        GameObject add_temo = new GameObject();
        AddTemotte work_temo = add_temo.AddComponent<AddTemotte>();
        work_temo.Init(rt);
        // The new item has just been added as the last child, so the beam is moved after it to
        // keep drawing on top.
        beam_rt.SetSiblingIndex(rt.childCount - 1);
        add_temo_list.Add(work_temo);
        return work_temo;
    }

    public float UpdateInertiaMove()
    {
        // Heads for the target's anchoredPosition, or for the patrol edge at x ±1400 at its own
        // height. Only x changes: it adds GetSpeed with the sign of the horizontal direction and
        // returns the horizontal gap measured before the step. Example: at x 1000 heading right
        // with speed 5, it moves to 1005 and returns 400.
        float move_distance_x = 0;
        
        RectTransform target_rt = null;
        Vector2 target_pos;
        if(target_servent != null){
            target_rt = target_servent.GetComponent<RectTransform>();
            target_pos = target_rt.anchoredPosition;
        }else if(work_is_left_move){
            target_pos = new Vector2(-1400,this.rt.anchoredPosition.y);
        }else{
            target_pos = new Vector2(1400,this.rt.anchoredPosition.y);
        }

        Vector2 target_anchored = rt.anchoredPosition;
        this.move_dir = target_pos - rt.anchoredPosition;
        move_distance_x = Mathf.Abs(this.move_dir.x);
        this.move_dir.Normalize();
        float work_speed = GetSpeed();
        if(this.move_dir.x < 0)work_speed *= -1;
        target_anchored.x += work_speed;
        rt.anchoredPosition = target_anchored;
        ChangeDirection(target_pos.x);

        return move_distance_x;

    }
}

/*
 * Runs one player character on the main map as a state machine that is advanced once per
 * UpdateState call: it grows into the world, walks to a mine and into it, works the mine for
 * materials, tires when HP runs out, and walks home and shrinks away. The fine-grained inherited
 * `state` drives each step, while `s_state` records what the current walk is for, so that a
 * finished move knows what comes next. HP, follower count and levels live on the shared UsrPlayer
 * record. Each update turns HP into a percentage, derives the follower count from it and has
 * TemotteManager create or delete followers to match. Callers steer it through GoToMine,
 * EnterMine, ExeCommand, ExeGoHome, WaitingOrder and RequestAddTemotte. Init must run first, and
 * it calls ReloadMaxParam before any HP percentage is computed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DataBase;

public class ServentChara : TemotteBase
{
    /// <summary>
    /// Number of countdown steps between work hits and walking HP drains. do_wait loses one per
    /// UpdateState call in WORK and AB_MOVE and is refilled from this value.
    /// </summary>
    private static readonly float ATTACK_WAIT = 21;
    /// <summary>
    /// Serves as the floor in GetSpeed and is also reused as a 0.1 HP fraction in RecoveryTemotte.
    /// </summary>
    private static readonly float TEMOTTE_MIN_SPEED = 0.1f;
    private static readonly float TEMOTTE_MAX_SPEED = 50;
    /// <summary>
    /// 50 - 0.1 = 49.9, the speed GetSpeed returns while heading home.
    /// </summary>
    private static readonly float TEMOTTE_DIST_SPEED = TEMOTTE_MAX_SPEED - TEMOTTE_MIN_SPEED;

    /// <summary>
    /// Records the purpose of the current walk. AB_MOVE and AB_MOVE_END read MOVE_TO_MINE and
    /// MOVE_TO_ENTER to pick the next step; DEPARTURE and INITED are set but are not branched on
    /// here.
    /// </summary>
    public enum ServentState
	{
		NONE,
		INITED,
		DEPARTURE,
		MOVE_TO_MINE,
        MOVE_TO_ENTER,
		WORK,
		GOHOME,
        COMMAND,
	}

	protected ServentState s_state = ServentState.NONE;
    protected MineObject target_mine = null;
    /// <summary>
    /// Index of the mine chosen by GoToMine, which is either the argument's own index or the
    /// reserved one.
    /// </summary>
    protected int target_mine_idx = 0;
	/// <summary>
	/// Stand point outside the mine, with the per-idx y offset applied. ExitMine walks back to it.
	/// </summary>
	protected Vector3 target_mine_pos;
    /// <summary>
    /// Entry slot passed to EnterMine; -1 until EnterMine is called.
    /// </summary>
    protected int target_mine_pos_idx = -1;
    /// <summary>
    /// Pending mine order; -1 means none. Any other value makes AB_MOVE, WORK, GO_HOME and
    /// GO_HOME_END drop what they are doing. GoToMine consumes the value, and GoHome clears it.
    /// </summary>
    protected int reserve_target_mine_idx = -1;
    protected Balloon balloon = null;

	private Image icon_img = null;

	private Image command_talk_img = null;

	/// <summary>
	/// Guard so that repeated WaitingOrder calls do not overwrite the saved pre-command state, and
	/// so that CancelWaitingOrder restores only once.
	/// </summary>
	protected bool is_command_wait = false;

	/// <summary>
	/// Set by CheckHp when HP reaches zero. While it is true, UpdateBackupState stops refreshing
	/// tired_before_*, which keeps the state the character was in before it tired.
	/// </summary>
	protected bool is_tired = false;

	/// <summary>
	/// When true, HP, follower and stat handling is skipped; only the image, icon and appearance
	/// states of the switch do anything.
	/// </summary>
	protected bool is_use_ui_only = false;

	/// <summary>
	/// Saved by WaitingOrder and restored by CancelWaitingOrder. The recovery paths also rewrite it
	/// so that a later cancel returns to FIND_MINE or WORK.
	/// </summary>
	protected TemotteBase.State command_before_state;
    protected AnimationType command_before_ani_type;

    protected TemotteBase.State tired_before_state;
    protected AnimationType tired_before_ani_type;

    /// <summary>
    /// Saved by RequestAddTemotte and restored by CompleteAddTemotte.
    /// </summary>
    protected State contena_before_state;
    protected AnimationType contena_before_ani_type;

    protected float backup_hp = 0;
    protected float backup_temotte_num = 0;

    protected int attribute = 0;
    protected int param_type = 0;

    protected float hp_max = 0;
    protected float move_speed;
    protected float work_speed;
    protected float stamina;
    protected float recovery;
    protected float temotte_max = 0;
    protected int temotte_lim_max = 0;

    /// <summary>
    /// usr_player.hp as a 0–100 percentage of hp_max. Under 10 it means zero followers, the
    /// recovery balloon and water-drop effects.
    /// </summary>
    protected float hp_persent;
    /// <summary>
    /// Follower count at the last sync. Its difference from usr_player.temo_count is how many
    /// followers UpdateState creates or deletes.
    /// </summary>
    protected int temotte_bef_cnt;

    /// <summary>
    /// While true, UpdateState skips HP recomputation and follower sync, and parks a walking or
    /// tired character in ADD_TEMOTTE.
    /// </summary>
    protected bool is_add_request;

    /// <summary>
    /// Set when CheckHp sends the tired character walking to a side point; cleared on arrival.
    /// </summary>
    protected bool is_tired_pos_go;

    /// <summary>
    /// Starts true and is read or written only through IsHomeFindMine and SetHomeFindMine.
    /// </summary>
    protected bool is_home_find_mine;

    /// <summary>
    /// Countdown shared by WORK hits and AB_MOVE HP drains, and reset to do_wait_max in FIND_MINE.
    /// </summary>
    protected float do_wait;
    protected float do_wait_max;

    /// <summary>
    /// Counts calls spent below 10% HP. The random start of 0..119 (the int overload excludes the
    /// max) staggers the first water drop.
    /// </summary>
    protected int tired_cnt = 0;

    /// <summary>
    /// Written when entering ADD_TEMOTTE; CompleteAddTemotte restores from contena_before_*
    /// instead.
    /// </summary>
    protected AnimationType add_temo_backup_anim_type;
    protected State add_temo_bacup_state;

	public ServentChara()
	{
	}

    /// <summary>
    /// Resets all per-run fields, reads the attribute and param type from the character master,
    /// and, unless UI-only, loads stats and derives HP percentage and follower count. The optional
    /// balloon is built hidden.
    /// </summary>
    public virtual void Init(int i_id, int i_idx, RectTransform i_home_rt, DataBase.UsrPlayer i_player, bool is_make_balloon = false, bool i_is_use_ui_only = false)
    {
        InitBase(i_id, i_idx, i_home_rt, this, i_player);

        s_state = ServentState.NONE;
        target_mine = null;
        target_mine_pos = Vector2.zero;
        target_mine_pos_idx = -1;
        reserve_target_mine_idx = -1;
        is_command_wait = false;
        is_tired = false;
        is_use_ui_only = i_is_use_ui_only;
        hp_persent = 0;
        temotte_bef_cnt = 0;
        is_add_request = false;

        is_home_find_mine = true;

        do_wait = ATTACK_WAIT;
        do_wait_max = ATTACK_WAIT;

        add_temo_backup_anim_type = AnimationType.NONE;
        add_temo_bacup_state = State.NONE;

        // The attribute is the type's position in Define.attrNameTbl plus one. A type missing from
        // the table gives IndexOf -1, so the attribute becomes 0.
        MstCharacter mst = Parameter.Instance.GetCharacter(id);
        if (mst != null)
        {
            attribute = Array.IndexOf(Define.attrNameTbl, mst.type) + 1;//1始まりにする
            param_type = mst.param_type;
        }

        if (!is_use_ui_only)
        {
            // Must come before the percentage below, because it sets hp_max. With hp_max 0, float
            // division gives Infinity or NaN rather than throwing. Example: hp 450 and hp_max 600
            // give 75.
            ReloadMaxParam();

            temotte_bef_cnt = 0;

            hp_persent = (usr_player.hp / hp_max) * 100f;

            CheckHp();

            // Overwrites usr_player.temo_count from the percentage just computed. temotte_bef_cnt
            // stays 0, so INIT spawns the full count.
            CheckTemotteNumFromHpRate();

            UpdateBackupState();

            tired_cnt = UnityEngine.Random.Range(0, 120);
        }

        // The recovery-drink balloon is attached to this character's rect. Its two buttons call
        // back into BalloonDrinkButton and BalloonADButton.
        if (is_make_balloon)
        {
            balloon = new Balloon();
            balloon.Make(rt, Balloon.BalloonType.RECOVERY_DRINK);
            balloon.SetDrinkButtonListener(new UnityAction(this.BalloonDrinkButton));
            balloon.SetADButtonListener(new UnityAction(this.BalloonADButton));
        
            balloon.Hide();
        }
    }

    public override void Release()
    {
        // Effect group 3 is the group that the water-drop, note and dust effects are created in.
        EffectManager.GetInstance().ReleaseEffectGroup(3, true);

        ReleaseTalkBalloon();

		ReleaseIcon();
		base.Release();
	}

	/// <summary>
	/// Runs one step. Outside UI-only mode it first refreshes the HP, tiredness and follower
	/// bookkeeping and the balloon, then executes the case for the current state. Several cases
	/// wait without changing state until an outside call such as GoToMine or EnterMine moves them
	/// on.
	/// </summary>
	public override void UpdateState()
	{
        if (is_exe_stop)
        {
            return;
        }

        if (!is_use_ui_only)
        {
            // Runs before CheckHp, so tired_before_* holds the state from the end of the previous
            // call when tiredness starts.
            UpdateBackupState();

            if (Define.is_debug)
            {
            }

            // A follower-add request parks only walking or tired characters in ADD_TEMOTTE. Any
            // other state keeps running while the request is pending.
            if (is_add_request)
            {
                if ((state == State.AB_MOVE_START) || (state == State.AB_MOVE))
                {
                    add_temo_backup_anim_type = ani_type;
                    add_temo_bacup_state = State.AB_MOVE_START;

                    AnimationPlay(AnimationType.THINK);

                    state = State.ADD_TEMOTTE;
                }
                else if (state == State.TIRED)
                {
                    add_temo_backup_anim_type = ani_type;
                    add_temo_bacup_state = State.WORK;

                    AnimationPlay(AnimationType.TIRED);

                    state = State.ADD_TEMOTTE;
                }
            }
            else
            {
                // Recomputed every call, so outside changes to usr_player.hp (drinks, RecoveryHP)
                // take effect on the next update.
                hp_persent = (usr_player.hp / hp_max) * 100f;

                CheckHp();

                // This rewrites temo_count from HP every call, so direct writes to temo_count, as
                // in RecoveryTemotteMax, last only until here.
                CheckTemotteNumFromHpRate();

                if (is_appear)
                {
                    // Once HP is above zero, a tired character resumes: to FIND_MINE with THINK if
                    // it tired while walking or searching, or to WORK with ATTACK if it tired
                    // while working. Other prior states leave it tired-looking. command_before_*
                    // is rewritten so that a later CancelWaitingOrder lands in the resumed state.
                    if (usr_player.hp > 0)
                    {
                        if ((state == State.TIRED) || (state == State.TIRED_GOTO_POINT) || (state == State.TIRED_GOTO_POINT_END))
                        {
                            //    状態遷移中

                            if ((tired_before_state == State.AB_MOVE_START) ||
                                (tired_before_state == State.AB_MOVE) ||
                                (tired_before_state == State.FIND_MINE))
                            {
                                command_before_state = state = State.FIND_MINE;
                                command_before_ani_type = AnimationType.THINK;
                                AnimationPlay(command_before_ani_type);
                            }
                            else if (tired_before_state == State.WORK)
                            {
                                command_before_state = state = State.WORK;
                                command_before_ani_type = AnimationType.ATTACK;
                                AnimationPlay(command_before_ani_type);
                            }

                            if (balloon != null)
                            {
                                balloon.Hide();
                            }
                        }
                        is_tired = false;
                    }

                    // Example: with 5 followers last synced and a count of 3, the two
                    // highest-index followers are deleted; from 3 to 5, two are made and queued
                    // for departure.
                    int def_num = temotte_bef_cnt - usr_player.temo_count;
                    if (def_num > 0)
                    {
                        for (int i = 0; i < def_num; i++)
                        {
                            TemotteManager.DeleteTemotteOneFromIdx(id, TemotteManager.FindTemotteMaxIndex(id));
                        }
                    }
                    else if (def_num < 0)
                    {
                        for (int i = 0; i < Mathf.Abs(def_num); i++)
                        {
                            int set_idx = TemotteManager.EmptyTemotteIndex(this);
                            TemotteBase tb = TemotteManager.MakeTemotte(false, attribute, set_idx, this, this.usr_player);
                            TemotteManager.AddHomeDepartureBuffer(this);
                        }
                    }

                    // Records the new count so that the next call only reacts to further changes.
                    temotte_bef_cnt = usr_player.temo_count;

                    // HPが10%を切っていたらPlayする
                    if ((hp_persent < 10f) && is_appear)
                    {
                        // About every 121 calls below 10% HP, tired_cnt passes 120 and one water
                        // drop plays, after which the counter restarts at 0.
                        tired_cnt++;
                        if (tired_cnt > 120)
                        {
                            MakePlayWaterDropEffect();
                            tired_cnt = 0;
                        }
                    }
                    
                }
            }

            if (balloon != null)
            {
                // The balloon shows below 10% HP, except while a follower add is pending or during
                // COMMAND. UpdateDirection runs either way.
                if ((hp_persent < 10f) && (!is_add_request) && (state != State.COMMAND))
                {
                    balloon.Show();
                }
                else
                {
                    balloon.Hide();
                }
                balloon.UpdateDirection();
            }
        }

        switch (state)
        {
            //-------------------------------------
            case State.NONE:
                {
                    break;
                }

            //-------------------------------------
            case State.IMAGE_READY:
                {
                    // Waits until the sprite's texture exists, then sizes the rect to the
                    // texture's pixel size before moving on.
                    if (img == null)
                    {
                        break;
                    }

                    if (img.sprite == null)
                    {
                        break;
                    }

                    if (img.sprite.texture == null)
                    {
                        break;
                    }

                    Vector2 size = new Vector2(img.sprite.texture.width, img.sprite.texture.height);
                    rt.sizeDelta = size;

                    state = State.INIT;
                   
                    break;
                }

            //-------------------------------------
            case State.INIT:
                {
                    // Builds the icon and talk bubble hidden, so they exist before ShowIcon or
                    // WaitingOrder needs them. It then spawns one follower per current count.
                    MakeIcon();
                    HideIcon();

					MakeTalkBalloon();
					UpdateTalkBalloonDirection();
					HideTalkBalloon();

                    if (!is_use_ui_only)
                    {
                        for (int i = 0; i < usr_player.temo_count; i++)
                        {
                            int set_idx = TemotteManager.EmptyTemotteIndex(this);
                            TemotteBase tb = TemotteManager.MakeTemotte(false, attribute, set_idx, this, usr_player);
                        }

                        temotte_bef_cnt = usr_player.temo_count;
                    }

                    state = State.INIT_END;

					s_state = ServentState.INITED;

                    break;
                }

            //-------------------------------------
            case State.INIT_END:
                {
                    break;
                }

            //-------------------------------------
            case State.WORLD_IN:
                {
					// ExeSmallToBig is polled each call and returns true when the grow-in
					// finishes.
					s_state = ServentState.DEPARTURE;
                    if (ExeSmallToBig())
                    {
                        state = State.WORLD_IN_END;
                    }
                    break;
                }

            //-------------------------------------
            case State.WORLD_IN_END:
                {
					// is_appear enables the follower sync and water-drop logic at the top of
					// UpdateState.
					is_appear = true;

                    TemotteManager.CompleteDeparture();

					state = State.FIND_MINE;
                    break;
                }

            //-------------------------------------
            case State.FIND_MINE:
                {
                    // Nothing in this case leaves FIND_MINE; GoToMine moves the character on to
                    // AB_MOVE_START.
                    do_wait = do_wait_max;
                    break;
				}

            //-------------------------------------
			case State.AB_MOVE_START:
				{
					AnimationPlay(AnimationType.WALK);

					state = State.AB_MOVE;
					break;
				}

            //-------------------------------------
            case State.AB_MOVE:
                {
                    // Walking costs HP on the shared do_wait countdown.
                    UpdateHpDec();
					if (s_state == ServentState.MOVE_TO_MINE)
					{
						// On the way to a mine, a home order turns the character around, and a
						// reserved order drops back to FIND_MINE so that GoToMine can pick up the
						// reserved mine.
						if (is_go_home)
						{
							GoHome();
							break;
						}
                        if (reserve_target_mine_idx != -1)
                        {
                            state = State.FIND_MINE;
                            break;
                        }
					}
                    else if (s_state == ServentState.MOVE_TO_ENTER)
                    {
                        // On the way into a mine, either order first walks the character back out
                        // through ExitMine.
                        if (is_go_home || (reserve_target_mine_idx != -1))
                        {
                            ExitMine();
                            break;
                        }
                    }

                    if (target_mine == null)
					{
						state = State.FIND_MINE;
						break;
					}

					// UpdateMove returns true on arrival at the StartMove target.
					if (UpdateMove())
					{
						state = State.AB_MOVE_END;
					}
                    break;
                }

            //-------------------------------------
            case State.AB_MOVE_END:
                {
					if (is_go_home)
					{
						GoHome();
						break;
					}

                    if (target_mine == null)
					{
						state = State.FIND_MINE;
						break;
					}

					switch (s_state)
					{
						// Arriving at the mine's stand point waits in FIND_ENTER for EnterMine.
						case ServentState.MOVE_TO_MINE:
							state = State.FIND_ENTER;
							break;

                        case ServentState.MOVE_TO_ENTER:
                        {
                            // Switching s_state to DEPARTURE stops this arrival from being handled
                            // twice. Any s_state other than the two handled here leaves the
                            // character in AB_MOVE_END.
                            s_state = ServentState.DEPARTURE;
                            ChangeDirection(target_mine.GetPos().x);
                            AnimationPlay(AnimationType.ATTACK);
                            state = State.WORK;

                            break;
                        }
					}

					break;
                }

            case State.FIND_ENTER:
                {
                    if (is_go_home)
                    {
                        GoHome();
                        break;
                    }
                    if (target_mine == null)
					{
						state = State.FIND_MINE;
						break;
					}
					break;
                }

			case State.WORK:
				{
					// Each of the three exits below goes to WORK_END with THINK. WORK_END only
					// clears is_enter_mine and then waits for an outside call.
					is_enter_mine = true;
					if (is_go_home)
					{
						state = State.WORK_END;
                        AnimationPlay(AnimationType.THINK);
						break;
					}

					if (reserve_target_mine_idx != -1)
					{
						state = State.WORK_END;
                        AnimationPlay(AnimationType.THINK);
						break;
					}

					if (target_mine == null)
					{
						state = State.WORK_END;
                        AnimationPlay(AnimationType.THINK);
						break;
					}

                    // With do_wait_max 21, a fresh countdown of 21 reaches 0 after 21 calls and
                    // hits on the next one, so there is one hit every 22 calls.
                    if (do_wait <= 0)
                    {
                        do_wait += do_wait_max;

                        float work = CalcAttackValue();

                        // A result of -1 costs no HP and drops nothing, 0 costs HP but drops
                        // nothing, and a positive result drops that many materials.
                        int damage = target_mine.AddDamage(work);

                        bool is_same_attr = (target_mine.GetAttribute() == attribute);
                        if (is_same_attr == true)
                        {
                            MakePlayOnpuEffect();
                        }

                        if (damage != -1)
                        {
                            // The HP cost is skipped when the entry's island_id is 1. HP is
                            // floored at 0, which CheckHp turns into tiredness on the next call.
                            if (UserParameter.Instance.GetEntry().island_id != 1)
                            {
                                float dec_hp = CalcDecHp();
                                usr_player.hp -= dec_hp;
                                if (usr_player.hp <= 0)
                                {
                                    usr_player.hp = 0;
                                }
                            }

                            if (damage != 0)
                            {
                                // The hit sound is chosen by the character's attribute, not the
                                // mine's. An attribute with no case plays nothing.
                                switch (attribute)
                                {
                                    case (int)MineObject.Attribute.FIRE:
                                        SoundManager.Instance.playSE(SoundDefine.SE_SIZAI_APPEAR_BLUE, 0.25f);
                                        break;
                                    case (int)MineObject.Attribute.WATER:
                                        SoundManager.Instance.playSE(SoundDefine.SE_SIZAI_APPEAR_GRAY, 0.25f);
                                        break;
                                    case (int)MineObject.Attribute.EARTH:
                                        SoundManager.Instance.playSE(SoundDefine.SE_SIZAI_APPEAR_GREEN, 0.25f);
                                        break;
                                    case (int)MineObject.Attribute.WIND:
                                        SoundManager.Instance.playSE(SoundDefine.SE_SIZAI_APPEAR_RED, 0.25f);
                                        break;
                                    case (int)MineObject.Attribute.LIGHT:
                                        SoundManager.Instance.playSE(SoundDefine.SE_SIZAI_APPEAR_VIOLET, 0.25f);
                                        break;
                                    default:
                                        break;
                                }
                                AppearMaterial(damage);
                        }
                        }
                    }
                    else
                    {
                        do_wait--;
                    }
					break;
				}

			case State.WORK_END:
				{
					// Stays here until an outside call moves the character on.
					is_enter_mine = false;
					break;
				}

			case State.EXIT_MINE:
				{
                    // Walks back to target_mine_pos, the stand point outside the mine.
                    if (UpdateMove())
					{
						state = State.EXIT_MINE_END;
					}
					break;
				}

			case State.EXIT_MINE_END:
				{
					// After leaving the mine, a home order walks the character home; otherwise it
					// searches again.
					if (is_go_home)
					{
						GoHome();
					}
					else
					{
                        state = State.FIND_MINE;
						break;
					}
					break;
				}

			case State.TIRED:
				{
					// Only a home order leaves TIRED here; the recovery block at the top handles
					// HP coming back.
					if (is_go_home)
					{
						GoHome();
						break;
					}
					break;
				}

            case State.TIRED_GOTO_POINT:
                {
                    if (is_go_home)
                    {
                        GoHome();
                        break;
                    }
                    if (UpdateMove())
                    {
                        state = State.TIRED_GOTO_POINT_END;
                    }
                    break;
                }

            case State.TIRED_GOTO_POINT_END:
                {
                    // On arrival the walk ends and the tired pose starts.
                    is_tired_pos_go = false;
                    AnimationPlay(AnimationType.TIRED);
                    state = State.TIRED;

                    break;
                }

            case State.COMMAND:
                {
                    // Frozen until CancelWaitingOrder restores the saved state.
                    break;
                }

			case State.GO_HOME:
				{
					// A new order given on the way home cancels the trip. GoHome cleared any
					// earlier reservation when the walk began.
					if (reserve_target_mine_idx != -1)
					{
						state = State.FIND_MINE;
                        AnimationPlay(AnimationType.WALK);
						break;
					}

					AnimationPlay(AnimationType.WALK);

					if (UpdateMove())
					{
						state = State.GO_HOME_END;
					}

                    // A dust effect is spawned on every call while walking home.
                    MakePlayDustEffect();
					break;
				}

			case State.GO_HOME_END:
				{
					if (reserve_target_mine_idx != -1)
					{
						state = State.FIND_MINE;
                        AnimationPlay(AnimationType.WALK);
						break;
					}

					// InitExeScale prepares the shrink that WORLD_OUT then polls until
					// ExeBigToSmall reports done.
					InitExeScale();
					state = State.WORLD_OUT;
					break;
				}

			case State.WORLD_OUT:
				{
                    if (ExeBigToSmall())
                    {
                        state = State.WORLD_OUT_END;
                    }
					break;
				}

			case State.WORLD_OUT_END:
				{
					// TemotteManager is told the exit finished, and the character idles in
					// DESTROY.
					TemotteManager.CompleteExit();
					state = State.DESTROY;
					break;
				}

            //-------------------------------------
            case State.DESTROY:
                {
                    break;
                }

            //-------------------------------------
            case State.WAIT:
                {
                    break;
                }

            //-------------------------------------
            case State.ADD_TEMOTTE:
                {
                    break;
                }

        }
	}

    /// <summary>
    /// Snapshots the state and animation every call until the character tires, so the values saved
    /// are the ones from just before tiredness.
    /// </summary>
    private void UpdateBackupState()
    {
        if (is_tired == false)
        {
            tired_before_ani_type = ani_type;
            tired_before_state = state;
        }
    }

    /// <summary>
    /// Turns zero HP into tiredness, but not while already tired, heading home, waiting for a
    /// command, or still appearing or initialising.
    /// </summary>
    private void CheckHp()
    {
        if (is_tired == true)
        {
            return;
        }

        if (is_go_home == true)
        {
            return;
        }

        if (is_tired == false)
        {
            if ((usr_player.hp <= 0) &&
                (state != State.TIRED) &&
                (state != State.TIRED_GOTO_POINT) &&
                (state != State.TIRED_GOTO_POINT_END) &&
                (state != State.COMMAND) &&
                (state != State.APPEAR_WAIT) &&
                (state != State.WORLD_IN) &&
                (state != State.WORLD_IN_END) &&
                (state != State.IMAGE_READY) &&
                (state != State.INIT) &&
                (state != State.INIT_END)
                )
            {
                is_tired = true;

                tired_before_state = state;
                tired_before_ani_type = ani_type;

                // 位置を調整させる
                if ((-200f <= rt.anchoredPosition.x) && (rt.anchoredPosition.x <= 200f))
                {
                    is_tired_pos_go = true;
                    if (idx == 0)
                    {
                        StartMove(new Vector2(-330, rt.anchoredPosition.y), 0);
                    }
                    else if (idx == 1)
                    {
                        StartMove(new Vector2(240, rt.anchoredPosition.y), 0);
                    }
                    else if (idx == 2)
                    {
                        StartMove(new Vector2(-586, rt.anchoredPosition.y), 0);
                    }
                    else if (idx == 3)
                    {
                        StartMove(new Vector2(496, rt.anchoredPosition.y), 0);
                    }
                    AnimationPlay(AnimationType.WALK);
                    state = State.TIRED_GOTO_POINT;
                }
                else
                {
                    AnimationPlay(AnimationType.TIRED);
                    state = State.TIRED;
                }
            }
        }
        else if (usr_player.hp > 0)
        {
            is_tired = false;
        }
    }

	/// <summary>
	/// Starts the walk to a mine. A reserved order takes priority over the argument: with reserve
	/// 7, mine 7 is looked up and the reservation cleared. If that mine is not found, the method
	/// returns and keeps the reservation.
	/// </summary>
	public void GoToMine(MineObject mo)
    {
        if (mo == null)
        {
            return;
        }

        int target_idx;
        if (reserve_target_mine_idx == -1)
        {
            target_idx = mo.GetIdx();
        }
        else
        {
            mo = MineManager.FindMineObject(reserve_target_mine_idx);
            if (mo == null)
            {
                return;
            }

            target_idx = reserve_target_mine_idx;
            reserve_target_mine_idx = -1;
        }

        s_state = ServentState.MOVE_TO_MINE;
        
        target_mine = mo;
        target_mine_idx = target_idx;
        target_mine_pos = GetMinePos(mo);
        // GetMinePos lowers the stand point by 10 per idx, so characters sharing a mine do not
        // overlap.
        StartMove((Vector2)target_mine_pos, 0);

        state = State.AB_MOVE_START;
    }

    /// <summary>
    /// s_state is left as it is; EXIT_MINE only waits for the move to finish.
    /// </summary>
    public void ExitMine()
    {
        StartMove((Vector2)target_mine_pos, 0);

        state = State.EXIT_MINE;

        AnimationPlay(AnimationType.WALK);
    }

    /// <summary>
    /// The offset is relative to the current position, and the mine slot is kept for
    /// GetEnterMineIdx.
    /// </summary>
    public void EnterMine(Vector3 offset_pos, int mine_pos_idx)
    {
        s_state = ServentState.MOVE_TO_ENTER;
        target_mine_pos_idx = mine_pos_idx;
        
        Vector3 target = (Vector3)rt.anchoredPosition;
        target += offset_pos;
        
        StartMove((Vector2)target, 0);
        state = State.AB_MOVE_START;
    }

	protected void GoHome()
	{
        // Targets home_rt's own position, without the per-idx offset that GetHomePos applies.
        StartMove(home_rt.anchoredPosition, 0);

        // Clearing the reservation means only an order given after this point can pull the
        // character back from the walk home.
        reserve_target_mine_idx = -1;

		state = State.GO_HOME;
	}

	public void BackupStatus()
	{
	}

	public void RestoreStatus()
	{
	}

    public void WaitingOrder()
    {
        if (!is_command_wait)
        {
            is_command_wait = true;
            command_before_state = state;
            state = State.COMMAND;
            command_before_ani_type = ani_type;
            AnimationPlay(AnimationType.THINK);
            ShowTalkBalloon();
        }
    }

    /// <summary>
    /// Restores the pre-command state, and replays the animation only if it differs from the
    /// current one.
    /// </summary>
    public void CancelWaitingOrder()
    {
        if (is_command_wait)
        {
            is_command_wait = false;
            state = command_before_state;
            if (command_before_ani_type != ani_type)
            {
                AnimationPlay(command_before_ani_type);
            }
            HideTalkBalloon();
        }
    }

    /// <summary>
    /// Only records the order. It takes effect when AB_MOVE, WORK or GO_HOME next checks it and
    /// GoToMine consumes it.
    /// </summary>
    public void ExeCommand(int mine_idx)
    {
        reserve_target_mine_idx = mine_idx;
    }

    public void ExeCommand(MineObject mo)
    {
        // mo must be non-null; its index is dereferenced directly.
        ExeCommand(mo.GetIdx());
    }

    public void ExeGoHome()
    {
        // Checked by the movement and work states, and it also stops CheckHp from starting
        // tiredness.
        is_go_home = true;
    }

    public void CancelGoHome()
    {
        // Clearing the flag does not stop a GO_HOME walk already under way, because that state
        // does not read it.
        is_go_home = false;
    }

    public void RecoveryHPMax()
    {
        usr_player.hp = hp_max;
    }

    /// <summary>
    /// Clamps the result to 0..hp_max, so a negative amount acts as damage floored at 0.
    /// </summary>
    public void RecoveryHP(float add_hp)
    {
        usr_player.hp += add_hp;
        if (usr_player.hp > hp_max)
        {
            usr_player.hp = hp_max;
        }
        else if (usr_player.hp < 0)
        {
            usr_player.hp = 0;
        }
    }

    public  void RecoveryHPFromTemotteNum(int add_temotte_num)
    {
        // HP worth one follower is 90% of usr_player.hp_max divided by the master follower count.
        // Example: hp_max 1000 and 9 followers give 100 each, so 3 followers restore 300. A master
        // count of 0 skips the division.
        float backup_hp = usr_player.hp_max * 0.9f;
        
        int mst_temotte = GetMstTemotte();
        if (mst_temotte > 0)
        {
            backup_hp /= mst_temotte;
        }

        RecoveryHP(backup_hp * add_temotte_num);
    }

    public int GetLostTemotteNum()
    {
        // temotte_max is truncated; the result is negative if the current count exceeds it.
        return (int)temotte_max - usr_player.temo_count;
    }

    public void RecoveryTemotteMax()
    {
        // Overwritten from HP by the next UpdateState call unless a follower add is pending.
        usr_player.temo_count = (short)(usr_player.temo_max_count + usr_player.temo_offset);
    }

	/// <summary>
	/// Derives the follower count from current HP without changing HP, then leaves tiredness the
	/// same way UpdateState does. Example: hp_max 1000, 9 followers and master HP 1000 give 100 per
	/// follower and a 100 threshold; hp 450 gives (450 - 100) / 100 + 1 = 4.5, which truncates to
	/// 4.
	/// </summary>
	public void RecoveryTemotte(float add_hp = -1)
    {
        short hp_temo_num = 0;

        float backup_hp = usr_player.hp_max * 0.9f;
        if (temotte_max > 0)
        {
            backup_hp /= temotte_max;
        }

        if ((GetMstHp() * TEMOTTE_MIN_SPEED) <= usr_player.hp)
        {
            hp_temo_num = (short)((usr_player.hp - (GetMstHp() * TEMOTTE_MIN_SPEED)) / backup_hp + 1);
        }
        else
        {
            hp_temo_num = 0;
        }

        usr_player.temo_count = hp_temo_num;

        if ((state == State.TIRED) || (state == State.TIRED_GOTO_POINT) || (state == State.TIRED_GOTO_POINT_END))
        {
            //    状態遷移中

            if ((tired_before_state == State.AB_MOVE_START) ||
                (tired_before_state == State.AB_MOVE) ||
                (tired_before_state == State.FIND_MINE))
            {
                command_before_state = state = State.FIND_MINE;
                command_before_ani_type = AnimationType.THINK;
                AnimationPlay(command_before_ani_type);
            }
            else if (tired_before_state == State.WORK)
            {
                command_before_state = state = State.WORK;
                command_before_ani_type = AnimationType.ATTACK;
                AnimationPlay(command_before_ani_type);
            }
        }
        else
        {
            command_before_state = state;
            command_before_ani_type = ani_type;
        }

        is_tired = false;
    }

    public void RequestAddTemotte()
    {
        // Saves what to return to; UpdateState then parks a walking or tired character in
        // ADD_TEMOTTE until CompleteAddTemotte.
        contena_before_state = state;
        contena_before_ani_type = ani_type;
        is_add_request = true;
    }

    public void CompleteAddTemotte()
    {
        state = contena_before_state;
        AnimationPlay(contena_before_ani_type);

        contena_before_state = State.NONE;
        contena_before_ani_type = AnimationType.NONE;
        is_add_request = false;
    }

    /// <summary>
    /// Mirrors the sprite by the sign of the x scale: a target to the left gives a positive scale,
    /// otherwise a negative one. dir is derived from end_pos, not from target_x, and the effects
    /// use its sign to offset spawn points.
    /// </summary>
    protected override void ChangeDirection(float target_x)
    {
        Vector3 rt_scale = rt.localScale;

        if (target_x < rt.anchoredPosition.x)
        {
            rt_scale.x = Mathf.Abs(rt_scale.x);
        }
        else
        {
            rt_scale.x = Mathf.Abs(rt_scale.x) * -1;
        }
        dir = end_pos;
        dir.x -= rt.anchoredPosition.x;
        dir.y -= rt.anchoredPosition.y;
        dir.Normalize();

        rt.localScale = rt_scale;

        // The icon and talk bubble re-mirror themselves from the parent's new scale.
        UpdateIconDirection();
        UpdateTalkBalloonDirection();
    }

    public void ShowBalloon()
    {
        if (balloon != null)
        {
            balloon.Show();
        }
    }

    public void HideBalloon()
    {
        if (balloon != null)
        {
            balloon.Hide();
        }
    }

    public void RemoveBalloon()
    {
        if (balloon != null)
        {
            balloon.Destroy();
            balloon = null;
        }
    }

    public void UpdateBalloonStatus()
    {
        if (balloon != null)
        {
            balloon.UpdateDrinkNum();
            // Re-applies the balloon's current type after updating the drink count.
            balloon.ChangeType(balloon.GetBalloonType());
        }
    }

    private void BalloonDrinkButton()
    {
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		// Only hands this player to SceneMain; DrinkButtonConnectEnd does the recovery once the
		// connection finishes.
		SceneMain.use_drink_player = usr_player;
		SceneMain.is_use_drink_connect = true;
    }

    /// <summary>
    /// Restores full HP and followers and hides the balloon, which must exist.
    /// </summary>
    public void DrinkButtonConnectEnd()
    {
		RecoveryHPMax();
		RecoveryTemotteMax();
		TemotteManager.UpdateRecoveryPanelAll();
		balloon.Hide();
    }

    private void BalloonADButton()
    {
		SoundManager.Instance.playSE(SoundDefine.SE_OK);

		// RecoveryTemotte does not read its argument and only rederives the follower count from
		// current HP.
		RecoveryTemotte(4000f);
		TemotteManager.UpdateRecoveryPanelAll();
		balloon.Hide();
    }

    //-----------------------------

    public bool IsUseUIOnly()
    {
        return is_use_ui_only;
    }

    public void ChangeScale(Vector3 s)
    {
        rt.localScale = s;
    }

    public void ChangePos(Vector2 p)
    {
        rt.anchoredPosition = p;
    }

    /// <summary>
    /// Example: move_speed 100 gives 9.98, or 19.96 under boost. Heading home always gives 49.9.
    /// The result is clamped to 0.1..50, so move_speed 0 yields 0.1.
    /// </summary>
    public override float GetSpeed()
    {
        float speed = TEMOTTE_MIN_SPEED;

        if (is_go_home)
        {
            speed = TEMOTTE_DIST_SPEED;
        }
        else
        {
            if (TemotteManager.IsBoost() == false)
            {
                speed = move_speed * 0.0998f;
            }
            else
            {
                speed = move_speed * 2 * 0.0998f;
            }
        }
        
        if (speed < TEMOTTE_MIN_SPEED)
        {
            speed = TEMOTTE_MIN_SPEED;
        }

        if (TEMOTTE_MAX_SPEED < speed)
        {
            speed = TEMOTTE_MAX_SPEED;
        }

        return speed;
    }

    public int GetParamType()
    {
        return param_type;
    }

    public int GetTemotteNum()
    {
        return usr_player.temo_count;
    }

    public int GetAttribute()
    {
        return attribute;
    }

    public MineObject GetTargetMineObject()
    {
        return target_mine;
    }

    public int GetTargetMineIndex()
    {
        return target_mine_idx;
    }

    public Vector3 GetTargetMinePos()
    {
        return target_mine_pos;
    }

    public int GetEnterMineIdx()
    {
        return target_mine_pos_idx;
    }

    protected override Vector2 GetHomePos()
    {
        // Diagnostic output is logged when home_rt is missing.
        if (home_rt == null)
        {
            Debug.Log("----- error -----");
            Debug.Log("sid : " + GetId());
            if (parent == null)
            {
                Debug.Log("is_servent : true");
            }
            Debug.Log("state ; " + GetState());
            Debug.Log("-----------------");
        }

        Vector2 pos = home_rt.anchoredPosition;
        // Staggers by 10 per idx; idx 2 sits 20 below the home point.
        pos.y -= 10f * GetIdx();
        return pos;
    }

    protected override Vector2 GetMinePos(MineObject mo)
    {
        Vector2 mine_pos = mo.GetPos();
        mine_pos.y -= 10f * GetIdx();

        return mine_pos;
    }

    public DataBase.UsrPlayer GetUsrPlayer()
    {
        return usr_player;
    }

    public bool IsHomeFindMine()
    {
        return is_home_find_mine;
    }

    public void SetHomeFindMine(bool i_home_find)
    {
        is_home_find_mine = i_home_find;
    }

	protected override string GetAnimatorPath()
	{
        // For id 12 the path is "Animation/Temotte/sc0012/sc0012".
        return string.Format("Animation/Temotte/sc{0:0000}/sc{1:0000}", id, id);
	}

	protected override string GetAnimationName(AnimationType a_type)
	{
		// Maps each animation type to a clip letter. NONE and any unlisted type give an empty
		// name.
		switch (a_type)
		{
			case AnimationType.NONE:
				return string.Empty;
			case AnimationType.WAIT:
				return string.Format("a");
			case AnimationType.WALK:
				return string.Format("b");
			case AnimationType.ATTACK:
				return string.Format("c");
			case AnimationType.THINK:
				return string.Format("d");
			case AnimationType.CHEER:
				return string.Format("e");
			case AnimationType.TIRED:
				return string.Format("f");
		}

		return string.Empty;
	}

    /// <summary>
    /// Maps HP percentage to followers: below 10 gives 0, and above that each 90/temotte_max points
    /// adds one. Example: temotte_max 9 and 55% give 45 / 10 + 1 = 5.5, truncated to 5; 100% gives
    /// 10, capped to 9 when param_type is 0. Other param types are not capped. With temotte_max 0
    /// the float division yields 1, which the cap turns into 0.
    /// </summary>
    protected void CheckTemotteNumFromHpRate()
	{
		if (attribute == (int)MineObject.Attribute.NONE)
		{
			return;
		}

		//HP割合から軍団の数を適正化させる
		if (hp_persent < 10)
		{
			usr_player.temo_count = 0;
			return;
		}
		else
		{
			usr_player.temo_count = (short)(((hp_persent - 10f) / (90f / temotte_max)) + 1);
		}

        if ((param_type == 0) && (usr_player.temo_count >= temotte_max))
        {
            usr_player.temo_count = (short)temotte_max;
        }
	}

    /// <summary>
    /// Starts from work_speed, doubles it for a matching attribute and doubles it again under
    /// boost. It then adds a bonus from the follower count based on the unboosted work_speed.
    /// </summary>
    protected float CalcAttackValue()
    {
        float attack_value = work_speed;
        bool is_attr_same = (attribute == target_mine.GetAttribute());
        if (is_attr_same == true)
        {
            attack_value *= 2;
        }

        bool is_boost = TemotteManager.IsBoost();
        if (is_boost == true)
        {
            attack_value *= 2;
        }

        int set_num = usr_player.temo_count;
        float add_value = 0;
        // Takes the count in groups of five, weighting each group's remainder by 0.02, 0.03 and
        // 0.04. Example: 12 followers give 2*0.02 + 2*0.03 + 2*0.04 = 0.18, so work_speed 10 adds
        // 1.8. A count of 10 gives remainders of 0, so it adds nothing.
        for (int i = 2; i < 5; i++)
        {
            if (set_num <= 0)
            {
                break;
            }

            add_value += (set_num % 5) * (0.01f * i);
            set_num -= 5;
        }

        attack_value += (work_speed * add_value);

        return attack_value;
    }

    /// <summary>
    /// Shares do_wait with WORK, so walking drains HP at the same 22-call rhythm as work hits. It
    /// is skipped on island_id 1.
    /// </summary>
    protected void UpdateHpDec()
    {
        if (do_wait <= 0)
        {
            if (UserParameter.Instance.GetEntry().island_id != 1)
            {
                float dec_hp = CalcDecHp();
                usr_player.hp -= dec_hp;
                if (usr_player.hp <= 0)
                {
                    usr_player.hp = 0;
                }
            }
            do_wait = do_wait_max;
        }
        else
        {
            do_wait--;
        }
    }

    protected float CalcDecHp()
    {
        // Example: 11.98 minus stamina 4 is 7.98, or 3.98 under boost, because boost doubles
        // stamina. The result is floored at 0 and scaled by the current map's dec_hp_rate when
        // that row exists.
        float dec_value = 11.98f;

        bool is_boost = TemotteManager.IsBoost();
        if (is_boost == false)
        {
            dec_value -= stamina;
        }
        else
        {
            dec_value -= stamina * 2;
        }

        if (dec_value < 0)
        {
            dec_value = 0;
        }

        DataBase.MstMapParam mstM = Parameter.Instance.GetMapParam(UserParameter.Instance.GetEntry().world_id, UserParameter.Instance.GetEntry().island_id);
        if (mstM != null)
        {
            dec_value *= mstM.dec_hp_rate;
        }

        return dec_value;
    }

    /// <summary>
    /// Scans forge levels from 1 upward until the first missing level and keeps the highest
    /// follower count seen. With no rows it returns 0.
    /// </summary>
    public int CalcLimitTemotteNum()
    {
        int lv = 1;
        int max_temotte = 0;
        while (true)
        {
            DataBase.MstForgeParam mstF = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, lv);
            if (mstF == null)
            {
                break;
            }

            if (max_temotte < mstF.temotte)
            {
                max_temotte = mstF.temotte;
            }

            lv++;
        }

        return max_temotte;
    }

    /// <summary>
    /// Reads from the current levels and offsets; it must run again after they change for stats and
    /// hp_max to follow.
    /// </summary>
    public void ReloadMaxParam()
    {
        move_speed = GetMstMoveSpeed();
        work_speed = GetMstWorkSpeed();
        stamina = GetMstStamina();
        recovery = GetMstRecovery();
        temotte_max = GetMstTemotte();

        hp_max = GetMstHp();

        temotte_lim_max = CalcLimitTemotteNum();
    }

    public float GetMstHp()
    {
        // Uses the temo_level row, the same row GetMstTemotte reads.
        DataBase.MstForgeParam mstF = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.temo_level);
        if (mstF != null)
        {
            return mstF.hp;
        }
        else
        {
            return 0;
        }
    }

    public float GetMstMoveSpeed()
    {
        DataBase.MstForgeParam mstF;
        float ret = 0;

        // The level's row value plus the player's offset. A missing row gives 0, and the offset is
        // dropped too. The other stat getters follow the same pattern.
        mstF = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.move_level);
        if (mstF != null)
        {
            ret = mstF.move + usr_player.move_offset;
        }

        return ret;
    }

    public float GetMstWorkSpeed()
    {
        DataBase.MstForgeParam mstF;
        float ret = 0;

        mstF = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.work_level);
        if (mstF != null)
        {
            ret = mstF.work + usr_player.work_offset;
        }

        return ret;
    }

    public float GetMstStamina()
    {
        DataBase.MstForgeParam mstF;
        float ret = 0;

        mstF = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.stamina_level);
        if (mstF != null)
        {
            ret = mstF.stamina + usr_player.stamina_offset;
        }

        return ret;
    }

    public float GetMstRecovery()
    {
        DataBase.MstForgeParam mstF;
        float ret = 0;

        mstF = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.recovery_level);
        if (mstF != null)
        {
            ret = mstF.recovery + usr_player.recovery_offset;
        }

        return ret;
    }

    public int GetMstTemotte()
    {
        DataBase.MstForgeParam mstF = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(id, usr_player.temo_level);
        if (mstF != null)
        {
            return (mstF.temotte + usr_player.temo_offset);
        }
        else
        {
            return 0;
        }
    }

    public float GetHpPercent()
    {
        return hp_persent;
    }

    /// <summary>
    /// Spawns num materials, each starting at a random point within a fifth of the mine's size
    /// around its centre and dropping to a random x within 384 of the mine, 40 to 440 below it.
    /// </summary>
    public void AppearMaterial(int num)
    {
        MineObject mo = target_mine;
        RectTransform mine_rt = mo.GetComponent<RectTransform>();

        bool is_hp = false;
        float left;
        float right;

        for (int i = 0; i < num; i++)
        {
            GameObject material_go = MaterialManager.MakeMaterialObject(mo.GetAttribute(), id, true);

            MaterialObject mate_scr = material_go.GetComponent<MaterialObject>();

            Vector3 work_pos = new Vector3(mine_rt.anchoredPosition.x + UnityEngine.Random.Range(-mine_rt.sizeDelta.x / 5f, mine_rt.sizeDelta.x / 5f),
                                          mine_rt.anchoredPosition.y + UnityEngine.Random.Range(-mine_rt.sizeDelta.y / 5f, mine_rt.sizeDelta.y / 5f));

            left = mine_rt.anchoredPosition.x - 384f;
            right = mine_rt.anchoredPosition.x + 384f;
            // Edges beyond ±1200 are pushed out to ±1232.
            if (left < -1200f)
            {
                left = -1232f;
            }
            if (1200f < right)
            {
                right = 1232f;
            }

            Vector3 drop_pos;
            // When pylon limits are set (left limit nonzero), an edge near a limit is moved inside
            // it. A left edge at the left limit moves 25 + 472 further in, and a right edge at the
            // right limit is pulled in the same amount.
            if (PilonManager.GetLimitLeftX() != 0)
            {
                if (left <= PilonManager.GetLimitLeftX() + 25f)
                {
                    left = PilonManager.GetLimitLeftX() + 25f + 600f - 128f;
                }
                else if (PilonManager.GetLimitRightX() - 25f <= left)
                {
                    left = PilonManager.GetLimitRightX() - 25f;
                }

                if (right <= PilonManager.GetLimitLeftX() + 25f)
                {
                    right = PilonManager.GetLimitLeftX() + 25f;
                }
                else if (PilonManager.GetLimitRightX() - 25f <= right)
                {
                    right = PilonManager.GetLimitRightX() - 25f - 600f + 128f;
                }

                drop_pos = new Vector3(UnityEngine.Random.Range(left, right),
                                      mine_rt.anchoredPosition.y + UnityEngine.Random.Range(-40f, -440f));
            }
            else
            {
                drop_pos = new Vector3(UnityEngine.Random.Range(left, right),
                                      mine_rt.anchoredPosition.y + UnityEngine.Random.Range(-40f, -440f));
            }

            mate_scr.Appear(work_pos, drop_pos);

            // The first time the mine's HP reads 0 inside the loop, 5 to 9 extra materials are
            // added to this same loop and a voice clip is queued.
            if ((is_hp == false) && (mo.GetHp() <= 0))
            {
                num += UnityEngine.Random.Range(5, 10);
                is_hp = true;
            }
        }

        if (is_hp == true)
        {
            // Plays the character's voice clip id plus 4 or 5 (the int overload excludes 6).
            SoundManager.Instance.playVOICE(0, SoundManager.Instance.GetVoiceClipId(id) + UnityEngine.Random.Range(4, 6));
        }

        mo.UpdateHpScale();
    }

	/// <summary>
	/// Builds a tilted, non-clickable attribute icon above the character; attribute 3 loads
	/// "images/MainMap/msg_elem_003". Any previous icon is destroyed first.
	/// </summary>
	private void MakeIcon()
	{
		string img_path = string.Empty;

        ReleaseIcon();

		GameObject new_go = new GameObject();
		RectTransform new_rt = new_go.AddComponent<RectTransform>();
		icon_img = new_go.AddComponent<Image>();
		new_go.name = "icon";
		new_rt.SetParent(rt);
		new_rt.pivot = new_rt.anchorMin = new_rt.anchorMax = new Vector2(0.5f, 0.0f);
		new_rt.anchoredPosition = new Vector2(0f, 160f);
		new_rt.localScale = Vector3.one;
		new_rt.eulerAngles = new Vector3(0, 0, 30);

		img_path = string.Format("images/MainMap/msg_elem_{0:000}", attribute);
		icon_img.sprite = Resources.Load<Sprite>(img_path);
        icon_img.raycastTarget = false;

        UpdateIconDirection();
    }

	public void ReleaseIcon()
	{
		if (icon_img == null)
		{
			return;
		}

		Destroy(icon_img.gameObject);
		icon_img = null;
	}

	public void ShowIcon()
	{
		if (icon_img != null)
		{
			icon_img.gameObject.SetActive(true);
		}
	}

	public void HideIcon()
	{
		if (icon_img != null)
		{
			icon_img.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Mirrors the icon to match the parent's x scale, swapping its side and tilt. It returns early
	/// while parent_rt is unset.
	/// </summary>
	public void UpdateIconDirection()
	{
		if (icon_img == null)
		{
			return;
		}

		if (parent_rt == null)
		{
			return;
		}

		RectTransform rt = icon_img.GetComponent<RectTransform>();
		if (parent_rt.localScale.x < 0)
		{
			rt.localScale = new Vector2(-1, 1);
			rt.anchoredPosition = new Vector2(40f, 120f);
			rt.eulerAngles = new Vector3(0, 0, -30);
		}
		else
		{
			rt.localScale = new Vector2(1, 1);
			rt.anchoredPosition = new Vector2(-40f, 120f);
			rt.eulerAngles = new Vector3(0, 0, 30);
		}
	}

	/// <summary>
	/// Builds the command bubble as a sprite with a centred black text child holding the
	/// character's command_talk, or an empty string when no master row exists.
	/// </summary>
	public void MakeTalkBalloon()
	{
		string img_path = string.Empty;

		ReleaseTalkBalloon();

		GameObject cur_go = new GameObject();
		RectTransform cur_rt = cur_go.AddComponent<RectTransform>();
		command_talk_img = cur_go.AddComponent<Image>();
		cur_go.name = "command_talk";
		cur_rt.SetParent(rt);
		cur_rt.anchorMax = cur_rt.anchorMin = new Vector2(0.5f, 0.0f);
		cur_rt.pivot = new Vector2(0.5f, 0.5f);
		cur_rt.anchoredPosition = new Vector2(0, 150);
		cur_rt.localScale = Vector3.one;
        cur_rt.sizeDelta = new Vector2(128f, 75f);

        img_path = "images/MainMap/msg_fukidasi";
		command_talk_img.sprite = Resources.Load<Sprite>(img_path);
        command_talk_img.raycastTarget = false;

        GameObject txt_go = new GameObject();
		RectTransform txt_rt = txt_go.AddComponent<RectTransform>();
		Text txt = txt_go.AddComponent<Text>( );
		txt_go.name = "text";
		txt_rt.SetParent( cur_rt );
		txt_rt.pivot = new Vector2(0.5f, 0.5f);
		txt_rt.anchorMax = txt_rt.anchorMin = new Vector2(0.5f, 0.5f);
		txt_rt.anchoredPosition = new Vector2(0, 12);
		txt_rt.localScale = Vector3.one;
		txt_rt.sizeDelta = new Vector2(115f, 40f);
		// Uses an OS-provided Arial at size 16 rather than a bundled font.
		txt.font = Font.CreateDynamicFontFromOSFont( "Arial", 16 );
		txt.color = new Color(0, 0, 0, 1);
		txt.alignment = TextAnchor.MiddleCenter;
		txt.fontSize = 16;

		DataBase.MstCharacter mstS = Parameter.Instance.GetCharacter(usr_player.character_id);
		if(mstS == null){
			txt.text = string.Empty;
		}else{
			txt.text = mstS.command_talk;
		}
	}

	public void ReleaseTalkBalloon()
	{
		if (command_talk_img != null)
		{
			Destroy(command_talk_img.gameObject);
			command_talk_img = null;
		}
	}

	public void ShowTalkBalloon()
	{
		if (command_talk_img != null)
		{
			command_talk_img.gameObject.SetActive(true);
		}
	}

	public void HideTalkBalloon()
	{
		if (command_talk_img != null)
		{
			command_talk_img.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Mirrors the bubble and moves it to the opposite side, ±64, when the parent flips.
	/// </summary>
	public void UpdateTalkBalloonDirection()
	{
		if (command_talk_img == null)
		{
			return;
		}
		
		if (parent_rt == null)
		{
			return;
		}
		
		RectTransform rt = command_talk_img.GetComponent<RectTransform>();
		if (parent_rt.localScale.x < 0)
		{
			rt.localScale = new Vector2(-1, 1);
			rt.anchoredPosition = new Vector2(-64f, 160f);
		}
		else
		{
			rt.localScale = new Vector2(1, 1);
			rt.anchoredPosition = new Vector2(64f, 160f);
		}
	}

    /// <summary>
    /// Plays one water drop at quarter scale, 50 above the character and shifted 20 in x to the
    /// side that dir.x's sign selects.
    /// </summary>
    public void MakePlayWaterDropEffect()
    {
        EffectObject eo = EffectManager.GetInstance().MakeEffect(3, EffectManager.EffectType.WATER_DROP, 1, Color.white, true);

        RectTransform eo_rt = eo.GetComponent<RectTransform>();
        eo_rt.anchoredPosition = Vector2.zero;

        eo.SetLoopCount(1);
        eo.SetScale(0.25f);

        Vector2 set_pos = rt.anchoredPosition;
        set_pos.y += 50f;
        if (dir.x < 0)
        {
            set_pos.x += 20;
        }
        else
        {
            set_pos.x -= 20;
        }

        eo.SetPos(set_pos);
        eo.Play(); 
    }

    /// <summary>
    /// Same as the water drop, but a note effect placed 120 above; it plays on matching-attribute
    /// hits.
    /// </summary>
    public void MakePlayOnpuEffect()
    {
        EffectObject eo = EffectManager.GetInstance().MakeEffect(3, EffectManager.EffectType.ONPU, 1, Color.white, true);

        RectTransform eo_rt = eo.GetComponent<RectTransform>();
        eo_rt.anchoredPosition = Vector2.zero;

        eo.SetLoopCount(1);
        eo.SetScale(0.25f);

        Vector2 set_pos = rt.anchoredPosition;
        set_pos.y += 120f; 
        if (dir.x < 0)
        {
            set_pos.x += 20;
        }
        else
        {
            set_pos.x -= 20;
        }

        eo.SetPos(set_pos);
        eo.Play();
    }

    /// <summary>
    /// Dust at half scale at the character's own position, spawned each call while walking home.
    /// </summary>
    public void MakePlayDustEffect()
    {
        EffectObject eo = EffectManager.GetInstance().MakeEffect(3, EffectManager.EffectType.DUST, 1, Color.white, true);

        RectTransform eo_rt = eo.GetComponent<RectTransform>();
        eo_rt.anchoredPosition = Vector2.zero;

        eo.SetLoopCount(1);
        eo.SetScale(0.5f);

        Vector2 set_pos = rt.anchoredPosition;

        eo.SetPos(set_pos);
        eo.Play();
    }
}

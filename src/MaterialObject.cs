/*
 * Animates one material pickup frame by frame. Init sets the final id, which may randomly become 6
 * or 7. Appear starts a 15-frame arc with scale growth, after which the pickup bounces with
 * decaying velocity until it settles in APPEAR_END. Collect is accepted only once the pickup has
 * landed or is bouncing. It credits SceneMain right away, flies the pickup toward the collect
 * target, and destroys it on arrival. ExeStop freezes Update until ExeStart.
 */
using UnityEngine;

public class MaterialObject : MonoBehaviour
{
    public enum State
    {
        NONE,

        APPEAR_START,
        APPEAR_ING,
        APPEAR_END,

        BOUND_START,
        BOUND_ING,
        BOUND_END,

        COLLECT_START,
        COLLECT_ING,
        COLLECT_END,
    }

    private RectTransform rt;
    private RectTransform collect_rt;
    private State         state;
    /// <summary>
    /// During appear, start_pos and end_pos are the launch point and landing point. Collect reuses
    /// them as the current position and the target.
    /// </summary>
    private Vector3       start_pos;
    private Vector3       end_pos;
    private Vector3       calc_pos;
    private float         calc_frame;
    private float         rot_add;
    private int           id;
    /// <summary>
    /// This is the per-frame velocity while bouncing, and bound_cnt counts the bounces.
    /// </summary>
    private Vector2       bound_vec;
    private int           bound_cnt;
    private bool          is_exe_stop;

    public void ExeStart()
    {
        if (is_exe_stop)
        {
            is_exe_stop = false;
        }
    }

    public void ExeStop()
    {
        if (!is_exe_stop)
        {
            is_exe_stop = true;
        }
    }

	void Start () 
    {
	
	}
	
	void Update () 
    {
        // When stopped, Update returns before the switch, so the state and position stay frozen.
        if (is_exe_stop)
        {
            return;
        }

        switch (state)
        {
            case State.NONE:
                break;
            case State.APPEAR_START:
                calc_frame = 0.0f;
                // With calc_frame at 0, calc_pos equals start_pos.
                calc_pos   = (end_pos - start_pos) * calc_frame;
                calc_pos   = new Vector3(calc_pos.x + start_pos.x, calc_pos.y + start_pos.y);
                rt.anchoredPosition = calc_pos;
                state      = State.APPEAR_ING;
                break;
            case State.APPEAR_ING:
                rt.Rotate(new Vector3(0, 0, rot_add));
                // Progress grows by 1/15 per frame. X moves linearly, while the y offset is scaled
                // by -cos(progress × 160°): it starts below the start y and ends near 0.94 of the
                // full rise. The final frame snaps to end_pos at full scale.
                calc_frame += 1.00f / 15.0f;
                calc_pos    = end_pos - start_pos;
                calc_pos    = new Vector3(calc_pos.x * calc_frame + start_pos.x, calc_pos.y * calc_frame * -Mathf.Cos(calc_frame * (160.0f * Mathf.Deg2Rad)) + start_pos.y);
                if (calc_frame >= 1.0f)
                {
                    rt.anchoredPosition = end_pos;
                    rt.localScale       = Vector3.one;
                    state               = State.BOUND_START;
                }
                else
                {
                    rt.anchoredPosition = calc_pos;
                    rt.localScale       = new Vector3(calc_frame, calc_frame);
                }
                break;
            case State.BOUND_START:
                // The kick is a random sideways speed in [-10, 10] and an upward speed in [5, 10].
                bound_vec = new Vector2(Random.Range(-10.0f, 10.0f), Random.Range(5.0f, 10.0f));
                rt.Rotate(new Vector3(0, 0, rot_add));
                rt.anchoredPosition += bound_vec;
                bound_cnt            = 0;
                state                = State.BOUND_ING;
                break;
            case State.BOUND_ING:
                // If the next step would reach the landing y: a slow downward speed (between -5
                // and 0) ends the bounce. Otherwise spin and speed lose a third and y flips; for
                // example -9 becomes -6 and then +6. Above ground, gravity subtracts 1 per frame,
                // and the 11th bounce ends the motion.
                if ((rt.anchoredPosition.y + (bound_vec.y )) <= end_pos.y)
                {
                    if(-5 < bound_vec.y && bound_vec.y < 0 )
                    {
                        state = State.BOUND_END;
                    }
                    else
                    {
                        rot_add -= (rot_add / 3);
                        bound_vec.x -= (bound_vec.x / 3);
                        bound_vec.y -= (bound_vec.y / 3);
                        bound_vec.y *= -1;
                        bound_cnt++;
                        if (bound_cnt > 10)
                        {
                            state   = State.BOUND_END;
                        }
                    }
                }
                else
                {
                    bound_vec.y -= 1.0f;
                }

                // Side walls apply only when both limits are nonzero. Using half the width, an
                // edge beyond a limit reverses both the x speed and the spin.
                if (PilonManager.GetLimitLeftX() != 0.00f && PilonManager.GetLimitRightX() != 0.00f)
                {
                    if ((rt.anchoredPosition.x - (rt.sizeDelta.x * 0.5f)) < PilonManager.GetLimitLeftX() || PilonManager.GetLimitRightX() < (rt.anchoredPosition.x + (rt.sizeDelta.x * 0.5f)))
                    {
                        rot_add    *= -1;
                        bound_vec.x *= -1;
                    }
                }

                rt.anchoredPosition += bound_vec;
                rt.Rotate(new Vector3(0, 0, rot_add));
                break;
            case State.BOUND_END:
                // Resting is APPEAR_END, the state Recovery also restores.
                state = State.APPEAR_END;
                break;
            case State.APPEAR_END:
                break;
            case State.COLLECT_START:
                break;
            case State.COLLECT_ING:
                // The direction is fixed from start_pos to end_pos and scaled to 70 units per
                // frame. Arrival is tested on y alone, then the pickup snaps to the target.
                Vector3 add = Vector3.zero;
                add = end_pos - start_pos;
                add.Normalize();
                add *= 70.0f;
                rt.anchoredPosition = new Vector3(rt.anchoredPosition.x + add.x , rt.anchoredPosition.y + add.y);
                if (rt.anchoredPosition.y >= end_pos.y)
                {
                    rt.anchoredPosition = end_pos;
                    state = State.COLLECT_END;
                }

                break;
            case State.COLLECT_END:
                // Destroy is deferred to the end of the frame, so the renderer lookup below still
                // reaches this object.
                GameObject.Destroy(this.gameObject);
                
                // マテリアル解放
                Renderer _renderer = this.gameObject.GetComponent<Renderer>();
                if (_renderer != null && _renderer.materials != null)
                {
                    foreach (Material material in _renderer.materials)
                    {
                        Object.DestroyImmediate(material);
                    }
                }

                state = State.NONE;
                break;
        }
	}

    public void Init(RectTransform i_collect_rt, int i_id, int servent_id, bool is_hit = true)
    {
        // The map parameters come from map 1 on the player's current island. Init must run before
        // Appear, because rt is assigned here.
        DataBase.MstMapParam map_param = Parameter.Instance.GetMapParam(1, UserParameter.Instance.GetEntry().island_id);

        rt         = GetComponent<RectTransform>();
        collect_rt = i_collect_rt;
        id         = i_id;

        // Without a helper of parameter type 3, ids other than 6 and 7 get two independent rolls
        // in (0.0001, 100). The second roll, to id 7, overrides the first, and a rate of 5 gives
        // about a 5% chance. With such a helper, an integer roll in [0, 10000) is compared with
        // its stamina, so 250 gives a 2.5% chance of id 6.
        if (is_hit)
        {
            float r;
            ServentChara chara = TemotteManager.FindServentChara(servent_id);
            if (chara == null || chara.GetParamType() != 3) { // 炭の男
	            if (id != 6 && id != 7)
	            {
	                if (map_param.mine_hit_rate > 0)
	                {
	                    r = Random.Range(0.0001f, 100.0f);
	                    if (0.0f <= r && r < map_param.mine_hit_rate)
	                    {
	                        id = 6;
	                    }
	                }

	                if (map_param.mine_big_hit_rate > 0)
	                {
	                    r = Random.Range(0.0001f, 100.0f);
	                    if (0.0f <= r && r < map_param.mine_big_hit_rate)
	                    {
	                        id = 7;
	                    }
	                }
	            }
            } else {
                r = Random.Range(0, 10000);
                if (0.0f <= r && r < chara.GetMstStamina())
                {
                    id = 6;
                }
            }
        }
    }

    public void Appear(Vector3 spos, Vector3 epos)
    {
        start_pos           = spos;
        end_pos             = epos;
        // The spin is a random number of degrees per frame in [-40, 40]. The scale stays at zero
        // until APPEAR_ING grows it.
        rot_add             = Random.Range(-40.0f, 40.0f);
        rt.anchoredPosition = start_pos;
        rt.localScale       = Vector3.zero;
        state               = State.APPEAR_START;
    }

    public bool IsCollect()
    {
        // The pickup can be collected once it has landed or while it bounces, but not during the
        // appear arc or the collect flight.
        if (state == State.APPEAR_END   ||
            state == State.BOUND_START  ||
            state == State.BOUND_ING    ||
            state == State.BOUND_END)
        {
            return true;
        }
        return false;
    }

    public void Collect()
    {
        if(IsCollect())
        {
            // The target is the collect point raised by 30. The credit is the base value times 5:
            // 1500 for id 6, 500000 for id 7, and 50 otherwise. It is paid when the flight starts,
            // not on arrival.
            end_pos             = collect_rt.anchoredPosition;
            end_pos.y          += 30.0f;
            SoundManager.Instance.playSE(SoundDefine.SE_SIZAI_COLLECT);
            int consume_stamina = 0;
            int multiplier      = 5;
            if (id == 6)      { consume_stamina = 300 * multiplier; }
            else if (id == 7) { consume_stamina = 100000 * multiplier; }
            else              { consume_stamina = 10 * multiplier; }
            SceneMain.AddMaterialValue(id, consume_stamina);
            start_pos = this.transform.localPosition;
            state     = State.COLLECT_ING;
        }
    }

    public void Recovery(float x, float y, float rot)
    {
        // Recovery jumps straight to the resting state without animation. The rotation is added to
        // the current rotation.
        rt.anchoredPosition = new Vector2(x, y);
        rt.Rotate(new Vector3(0, 0, rot));
        state = State.APPEAR_END;
    }

    public State GetState()
    {
        return state;
    }

    public int GetId()
    {
        return id;
    }

    public Vector2 GetMoveEndPos()
    {
        return end_pos;
    }



    // 中断データ用成員取得
    public int BackupId()
    {
        // This returns the same 1-based id as GetId, and BackupSave uses it minus 1 as its count
        // index.
        return id;
    }
    public State BackupState()
    {
        return state;
    }
}

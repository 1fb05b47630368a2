/*
 * A servant character that walks a zigzag of waypoints across the screen and picks up material
 * objects that fall inside a circle attached to it. Init builds the waypoint array from the
 * work-speed stat and the pylon limits, resets the walk, and computes the circle offset.
 * UpdateState then runs a per-frame state machine: wait for the sprite, grow into the world, walk
 * and collect, go home, shrink and finish. In the WORK state, UpdateWork moves point_idx through
 * wall_point, and MaterialCollect tests every MaterialObject against the circle. The circle uses
 * hit_axis and circle_rate, which UpdateHitCircle sets.
 */
using UnityEngine;

public class CollectChara : ServentChara {
    /// <summary>
    /// The waypoints are stored in row pairs. An even index holds the left bound (min_x) and the
    /// odd index after it holds the right bound (max_x) at the same y. Rows go downward as the
    /// index grows.
    /// </summary>
    Vector2 [] wall_point;                      // 壁歩行するポイント.
    /// <summary>
    /// This is the index of the waypoint being walked to. is_reverse chooses whether UpdateWork
    /// steps forward or backward through the pairs.
    /// </summary>
    int     point_idx;
    bool    is_reverse;
    /// <summary>
    /// This is the offset from the character's anchored position to the centre of its collect
    /// circle. MaterialCollect mirrors its x part when the sprite is flipped.
    /// </summary>
    Vector2 hit_axis;
    /// <summary>
    /// This stamina value scales the collect radius (50 * circle_rate) and the x part of hit_axis.
    /// </summary>
    float circle_rate = 1.0f;

    public CollectChara() {
    }

    public GameObject MakeDebugCircle() {
        GameObject    obj = new GameObject();
        obj.name = "debug_circle";
        return( obj );
    }

    public void UpdateHitCircle() {
        circle_rate = GetMstStamina();

        Vector2 axis;
        DataBase.MstForgeParam param = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType( id, 1 );
        // The offset goes from the rect centre to its lower-left corner, then back in by half of a
        // 100-unit span scaled by the rate. For example, width 200 and rate 1 give -100 + 50 =
        // -50. It reads rt.sizeDelta as it stands when this is called.
        axis.x = -rt.sizeDelta.x / 2 + ( 100.0f * circle_rate ) / 2;
        // The y offset uses the forge parameter's stamina, not circle_rate.
        axis.y = -rt.sizeDelta.y / 2 + ( 100.0f * param.stamina ) / 2;
        hit_axis = axis;
    }

    public override void Init( int i_id, int i_idx, RectTransform i_home_rt, DataBase.UsrPlayer i_player, bool is_make_balloon = false, bool i_is_use_ui_only = false ) {
        base.Init( i_id, i_idx, i_home_rt, i_player, is_make_balloon, i_is_use_ui_only );
        MakeWallPoint();
        point_idx       = 0;
        is_reverse      = false;
        UpdateHitCircle();
    }

    public override void Release() {
        base.Release();
    }

    // 突然変異させないでね.
    public void MakeWallPoint() {
        // The work speed is truncated before it is doubled, so the size is always even and at
        // least 4. For example, a work speed of 3.7 gives 3 * 2 = 6 points, which is 3 rows.
        int size = (int)GetMstWorkSpeed() * 2;                     // 格好悪いコードになってしまうけど調整する
        if ( size < 4 ) {
            size = 4;
        }
        Vector2     work;
        float min_x = -1400.0f;             // 横の下限上限設定
        float max_x = 1400.0f;
        float START_Y = 538.0f;            
        // The rows run from y 538 down to 538 - 458 = 80. For size 6 the step is 229, so the rows
        // sit at 538, 309 and 80. The minimum size of 4 keeps the divisor at 1 or more.
        float DELTA_Y = 458.0f/( (size/2)-1 );

        // A nonzero pylon limit replaces the default bound, pulled 64 units inward.
        if ( PilonManager.GetLimitLeftX() != 0 ) {
            min_x = PilonManager.GetLimitLeftX() + 64;
        }

        if ( PilonManager.GetLimitRightX() != 0 ) {
            max_x = PilonManager.GetLimitRightX() - 64;
        }

        wall_point  = new Vector2[ size ];
        for ( int i=0;i<size;i+=2 ){
            work.x = min_x;
            work.y = START_Y - DELTA_Y * ( i / 2 );

            wall_point[ i ] = work;

            work.x          = max_x;
            work.y          = START_Y - DELTA_Y * ( i / 2 );
            wall_point[ i+1 ]  = work;
        }
    }

    public override void UpdateState() {
        if ( is_exe_stop == true ) {
            return;
        }

        switch ( state ) {
        case State.NONE:
            break;

        case State.IMAGE_READY:
	    // The state stays in IMAGE_READY until the sprite texture exists. After that, the rect is
	    // sized to the texture.
	    if ( img == null )		break;
	    if ( img.sprite == null )		break;
	    if ( img.sprite.texture == null )		break;
            RemoveBalloon();
            Vector2 tex_size = new Vector2( img.sprite.texture.width, img.sprite.texture.height );
            rt.sizeDelta = tex_size;
            state = State.INIT;
            break;

        case State.INIT:
            state = State.INIT_END;
            break;

        case State.INIT_END:
            s_state = ServentState.INITED;
            break;

        case State.WORLD_IN:
            s_state     = ServentState.DEPARTURE;
            if ( ExeSmallToBig() == true ) {
                state = State.WORLD_IN_END;
            }
            break;

        case State.WORLD_IN_END:
            // Ids 26 and 27 start at the top-left and top-right point respectively. Any other id
            // keeps the index that Init set, which is 0.
            if ( id == 26 ) {
                point_idx = 0;
            } else if ( id == 27 ) {
                point_idx = 1;
            }

            AnimationPlay( AnimationType.WALK );
            StartMove( wall_point[ point_idx ], 0, 0 );
            state = State.WORK;
            break;

        // アクティブ時の状態
        case State.WORK:
            // While go-home is requested, GoHome runs instead of walking and collecting.
            if ( is_go_home == true ) {
                GoHome();
            } else {
                UpdateWork();
                MaterialCollect();
            }
            break;

        case State.GO_HOME:
            if ( UpdateMove() == true ) {
                state = State.GO_HOME_END;
            }
            MakePlayDustEffect();
            break;

        case State.GO_HOME_END:
            InitExeScale();
            state       = State.WORLD_OUT;
            break;

        case State.WORK_END:
            break;

        case State.WORLD_OUT:
            if ( ExeBigToSmall() == true ) {
                state       = State.WORLD_OUT_END;
            }
            break;

        case State.WORLD_OUT_END:
            state = State.DESTROY;
            break;

        case State.DESTROY:
            break;

        // 待機
        case State.WAIT:
            break;
        }
    }

    private void UpdateWork() {
        UpdateMove();
        // On an even index the target is on the left, so arrival means x has reached or passed it.
        // The position is snapped to the point before the next move is started.
        if ( point_idx % 2 == 0 ) {
            if ( rt.anchoredPosition.x <= wall_point[ point_idx ].x ) {
                rt.anchoredPosition = wall_point[ point_idx ];
              if ( is_reverse == false ) {
                    // Going forward from a left point, +3 lands on the right point one row down.
                    // Going forward from a right point, +1 lands on the left point one row down.
                    // For 6 points, starting at 0, the cycle is 0,3,4,5,2,1,0 (7 clamps to 5 and
                    // reverses; -2 clamps to 0 and goes forward again).
                    point_idx = point_idx + 3;
                    if ( wall_point.Length <= point_idx ){
                        point_idx = wall_point.Length -1;
                        is_reverse = true;
                    }
                } else {
                     point_idx--;
                     if ( point_idx < 0 ) {
                         point_idx = 1;
                         is_reverse = false;
                     }
                }
                StartMove( wall_point[ point_idx ], 0, 0 );
            }
        } else {
            // On an odd index the target is on the right, so arrival means x has reached or passed
            // it.
            if ( wall_point[ point_idx ].x <= rt.anchoredPosition.x ) {
                rt.anchoredPosition = wall_point[ point_idx ];
              if ( is_reverse == false ) {
                    point_idx++;
                    if ( wall_point.Length <= point_idx ){
                        // If the forward step runs past the end, the walk jumps to the last left
                        // point and reverses. For 6 points starting at 1, the cycle is
                        // 1,2,5,4,3,0,1.
                        point_idx = wall_point.Length -1-1;
                        is_reverse = true;
                    }
                } else {
                     point_idx-=3;
                     if ( point_idx < 0 ) {
                         point_idx = 0;
                         is_reverse = false;
                     }
                }
                StartMove( wall_point[ point_idx ], 0, 0 );
            }
        }
    }

    private void MaterialCollect() {
        // Enumerating a Transform yields its direct children, so the loop visits each child of the
        // transform that GetComponentInChildren returns. Children without a MaterialObject are
        // skipped.
        foreach( RectTransform obj in MaterialManager.GetParentTransform().GetComponentInChildren<RectTransform>() ) {
            RectTransform rt2;
            if( obj == MaterialManager.GetParentTransform() ) {
                continue;
            }
            MaterialObject script = obj.GetComponent<MaterialObject>();
            if ( script == null ) {
                continue;
            }
            rt2 = obj.GetComponent<RectTransform>();

            Vector2 pos;
            Vector3 scale;

            scale = rt.localScale;

            // A negative x scale means the sprite is mirrored, so the x offset is mirrored too.
            if ( scale.x < 0 ) {
                pos.x = rt.anchoredPosition.x - hit_axis.x;
            } else {
                pos.x = rt.anchoredPosition.x + hit_axis.x;
            }

            pos.y = rt.anchoredPosition.y + hit_axis.y + 64.0f;
            // Each material counts as a circle of radius 22.4 at its anchored position. The
            // collector's circle has radius 50 * circle_rate and sits 64 units above the hit_axis
            // point.
            if ( IsHitCircle( rt2.anchoredPosition, 22.4f , pos, 50 * circle_rate ) == true ) {
                script.Collect();
            }
        }
    }

    // 二つが接触しているかどうかをチェック
    public bool IsHitCircle( Vector2 pos1, float r1, Vector2 pos2, float r2 ) {
        Vector2 c = pos2 - pos1;
        float n = Mathf.Sqrt( c.x * c.x + c.y * c.y );
        // Two circles hit when the distance between their centres is at most the sum of the radii,
        // so touching counts. For example, a distance of 70 against radii 22.4 + 50 = 72.4 is a
        // hit.
        if ( n <= r1+r2 ) {
            return( true );
        }
        return( false );
    }
}

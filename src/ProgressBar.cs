/*
 * A progress bar that pops in, shows value/max as the x scale of its front bar, and pops out and
 * destroys itself. MakeProgressBar instantiates the prefab, parents it and sets the max. Start
 * stores the prefab scale and hides the bar at zero scale. In() and Out() switch states that
 * Update animates in 0.1 scale steps per frame. While WORKING, Update writes the current value
 * into the value text every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour {
    public Transform BackBar;
    public Transform FrontBar;
    public Transform ValueText;
    public Transform MaxText;

    /// <summary>
    /// This is the scale the prefab had at Start. The pop animations scale between zero and this
    /// value.
    /// </summary>
    Vector3 init_scale;
    State   state;
    long    value;
    long    max_value;

    float   work_scale_value;
    Vector3 work_scale;

    public enum State {
        NONE,
        FRAME_IN,
        WORKING,
        WORKEND,
        FRAME_OUT,
    }

    public static GameObject MakeProgressBar( Transform i_parent, long max_value = 0 ) {
        GameObject    obj;
        GameObject    res = (GameObject)Resources.Load( "Prefab/ProgressBar" );

        obj = Instantiate( res );
        obj.transform.SetParent( i_parent, false );
        obj.name = "ProgressBar";

        ProgressBar script = obj.GetComponent<ProgressBar>();
        script.SetMax( max_value );
        return( obj );
    }


    // Use this for initialization
    void Start() {
        // Start runs after MakeProgressBar has already called SetMax, so the bar stays hidden
        // until In() is called.
        init_scale = transform.localScale;
        transform.localScale = Vector3.zero;
        work_scale_value = 0.0f;
    }

    // Update is called once per frame
    void Update() {
        switch ( state ) {
        case State.NONE:
            break;
        case State.FRAME_IN:
            // The scale grows by 0.1 per frame from zero, so the pop-in takes about ten frames
            // before it snaps to the full scale.
            if ( work_scale_value < 1.0f ) {
                work_scale = init_scale * work_scale_value;
                transform.localScale = work_scale;
                work_scale_value += 0.1f;
            } else {
                transform.localScale = init_scale;
                state = State.WORKING;
            }
            break;
        case State.WORKING:
            if ( ValueText != null ) {
                ValueText.GetComponent<Text>().text = value.ToString();
            }
            break;
        case State.WORKEND:
            break;
        case State.FRAME_OUT:
            // Out() does not reset work_scale_value, so the shrink starts from wherever the pop-in
            // left it.
            if ( work_scale_value > 0.0f ) {
                work_scale = init_scale * work_scale_value;
                transform.localScale = work_scale;
                work_scale_value -= 0.1f;
            } else {
                transform.localScale = Vector3.zero;
                Destroy( gameObject );
                state = State.NONE;
            }
            break;
        }
    }

    public void SetValue( long i_value ) {
        value = i_value;
        // Values are clamped only from above, so a negative value passes through unchanged. For
        // example, value 30 with max 120 gives a front-bar x scale of 0.25.
        if ( value > max_value ) {
            value = max_value;
        }
        float i = (float)value / (float)max_value;
        FrontBar.GetComponent<RectTransform>().localScale = new Vector3( i , 1 );
    }

    public void SetMax( long i_max ) {
        max_value = i_max;
        if ( MaxText != null ) {
            MaxText.GetComponent<Text>().text = max_value.ToString();
        }
        float i;
        // A zero max shows an empty bar instead of dividing by zero.
        if ( max_value == 0) {
            i = 0.0f;
        } else {
            i = (float)value / (float)max_value;
        }
        FrontBar.GetComponent<RectTransform>().localScale = new Vector3( i, 1 );
    }

    public void In() {
        state = State.FRAME_IN;
    }

    public void Out() {
        state = State.FRAME_OUT;
    }

    public bool IsMaxValue() {
        // This also returns true when both the value and the max are 0.
        if ( value >= max_value ){
            return( true );
        }
        return( false );
    }

    public long GetValue() {
        return( value );
    }

    public long GetMaxValue() {
        return( max_value );
    }

    public State GetState() {
        return( state );
    }
 }

/*
 * Per-instance black fade: each object has its own image, state and speed, and its alpha moves by
 * speed each frame toward 0 on FadeIn or toward 1 on FadeOut. makeFadeObj builds one from the
 * Prefab/fadeObj resource under a given parent and initializes it at once. Callers can therefore
 * set the speed, or jump with FadeOn and FadeOff, before Unity runs Start. FadeOn and FadeOff set
 * the alpha directly and land in the matching end state.
 */
using UnityEngine;
using UnityEngine.UI;

/** フェード処理 */
public class Fade2 : MonoBehaviour
{
    /// <summary>
    /// At 0.01 per frame a full fade takes about 100 frames.
    /// </summary>
    private const float DEFAULT_SPD = 0.01f;

    public enum State
    {
        NONE = 0,
        IN_START,
        IN,
        IN_END,
        OUT_START,
        OUT,
        OUT_END,
    }
    public Image image;
    /// <summary>
    /// Starts as NONE, so IsInEnd is true for a fresh object.
    /// </summary>
    State state;
    float speed;
    float work_value;
    /// <summary>
    /// Guards Start so the setup runs once, whether it is triggered by Initialize or by Unity.
    /// </summary>
    bool initialized;

    public State FadeState
    {
        get { return state; }
        private set { state = value; }
    }

    public static Fade2 makeFadeObj(Transform t_parent)
    {
        GameObject	org_obj;
		GameObject	fade_obj;
        Fade2      fade_cont;

		org_obj = Resources.Load ("Prefab/fadeObj") as GameObject;
        fade_obj = Instantiate(org_obj) as GameObject;
        fade_cont = fade_obj.GetComponent<Fade2>();
        // Passing false keeps the prefab's local position and scale under the new parent.
        fade_obj.transform.SetParent(t_parent, false);
        fade_cont.Initialize();
        return fade_cont;
    }

    void Start()
    {
        if (initialized) {
            return;
        }
        work_value = 0.0f;
        if (image == null) {
            image = GetComponent<Image>();
        }
        // Begins transparent and hidden, unlike Fade, which begins fully black.
        image.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        image.enabled = false;
        speed = DEFAULT_SPD;
        initialized = true;
    }

    public void Initialize()
    {
        // When Unity calls Start after this, it does nothing, so alpha and speed set after
        // Initialize are kept.
        initialized = false;
        Start();
    }

    void Update()
    {
        switch (state)
        {
            case State.NONE:
                break;
            case State.IN_START:
                // A fade continues from the current alpha, so a fade in started halfway through a
                // fade out goes back from that point.
                work_value = image.color.a;
                state = State.IN;
                break;
            case State.IN:
                work_value -= speed;
                if (work_value < 0)
                {
                    work_value = 0;
                    state = State.IN_END;
                }
                Color s = image.color;
                s.a = work_value;
                image.color = s;
                break;
            case State.IN_END:
                image.enabled = false;
                state = State.NONE;
                break;
            case State.OUT_START:
                work_value = image.color.a;
                state = State.OUT;
                break;
            case State.OUT:
                work_value += speed;
                if (work_value > 1)
                {
                    work_value = 1;
                    state = State.OUT_END;
                }
                s = image.color;
                s.a = work_value;
                image.color = s;
                break;
            case State.OUT_END:
                break;
        }
    }

	public void FadeIn()
	{
		image.enabled = true;
        state = State.IN_START;
	}

	public void FadeOut()
	{
		image.enabled = true;
        state = State.OUT_START;
	}

    /// <summary>
    /// フェードアウト完了チェック
    /// </summary>
    /// <returns>フェードアウト完了時は true を返す</returns>
    public bool IsOutEnd()
	{
		if(state == State.OUT_END){
			return true;
		}
		return false;
	}

    /// <summary>
    /// Becomes fully black at once and enters OUT_END; image.enabled is left unchanged.
    /// </summary>
    public void FadeOn()
    {
        work_value = 1;
        state = State.OUT_END;
        Color s = image.color;
        s.a = work_value;
        image.color = s;
    }

    public void FadeOff()
    {
        work_value = 0;
        // IN_END lets the next Update hide the image and move to NONE.
        state = State.IN_END;
        Color s = image.color;
        s.a = work_value;
        image.color = s;
    }


    public bool IsInEnd()
	{
        if (state == State.IN_END || state == State.NONE)
		{
			return true;
		}
		return false;
	}

    public void SetSpeed(float value)
    {
        speed = value;
    }

    public float GetSpeed()
    {
        return speed;
    }

    public bool IsCanUseFade()
    {
        if (image == null)
        {
            return false;
        }
        return true;
    }

}

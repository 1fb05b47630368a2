/*
 * Runs a screen fade on a black Image: the alpha rises to 1 on FadeOut and falls to 0 on FadeIn,
 * moving one speed step per frame. Everything except rootObj is static, so the static FadeIn,
 * FadeOut and query methods share one image and one state, advanced by the Update of whichever
 * instance is running. When fadeMode is non-zero, the fade is paired with a wipe. Ten strips from
 * the Wipe01 and Wipe02 prefabs slide in from both sides during a fade out, slide back during a
 * fade in, and are then destroyed.
 */
using UnityEngine;
using UnityEngine.UI;


/** フェード処理 */
public class Fade : MonoBehaviour
{
    /// <summary>
    /// Alpha step per frame; at 0.1 a full fade takes about ten frames.
    /// </summary>
    private const float DEFAULT_SPD = 0.1f;

    /// <summary>
    /// Distance each wipe strip travels, in canvas units.
    /// </summary>
    private const float wipeLength = 800;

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

    /// <summary>
    /// SetFadeMode's modes: 0 fades the black image, any other wipes.
    /// </summary>
    public class FadeMode
    {
        public const int BLACK = 0;
    }
    /// <summary>
    /// Shared by all instances and set by the first Start that finds it empty; FadeIn, FadeOut and
    /// FadeOutEnd all need it.
    /// </summary>
    public static Image image;
    public GameObject rootObj;
    static  State state;
    static  float speed;
    static  float work_value;

    /// <summary>
    /// Zero means a plain black fade; any other value adds the wipe.
    /// </summary>
    static int fadeMode = 0;

    static int wipeTime;
    static int wipeTimeMax;
    static float wipeSpeed;
    static float wipeLength2;
    /// <summary>
    /// Ten strip slots: even indices hold Wipe01 strips that enter from the left, odd indices hold
    /// Wipe02 strips that enter from the right.
    /// </summary>
    static GameObject[] wipeObj =new GameObject[10];
    static GameObject prefab_resource;
    static GameObject prefab_resource2;

    static Canvas rootCanvas = null;

    public static State FadeState
    {
        get { return state; }
        private set { state = value; }
    }

    void Start()
    {
        // Starts fully out with alpha 1 but the image hidden, so IsOutEnd is true at first, and a
        // later FadeIn shows black and fades it away.
        state = State.OUT_END;
        work_value = 0.0f;
        if (image == null) {
            image = GetComponent<Image>();
        }
        image.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        image.enabled = false;
        speed = DEFAULT_SPD;
    }

    void Update()
    {
        switch (state)
        {
            case State.NONE:
                break;
            case State.IN_START:
                // Uses the work_value left from the previous fade, before it is reloaded from the
                // alpha below, to get the number of frames for retracting the wipe. restartWipe
                // sets wipeTime to that full count so that wipeOutMove can count it down.
                restartWipe((int)Mathf.Ceil(work_value / speed));
                work_value = image.color.a;
                state = State.IN;
                break;
            case State.IN:
                work_value -= speed;
                if (fadeMode!=0){ wipeOutMove(); }
                // Dropping below zero ends the fade, and the wipe strips are destroyed at that
                // moment.
                if (work_value < 0)
                {
                    if (fadeMode != 0) { wipeInClose(); }
                    work_value = 0;
                    state = State.IN_END;
                }
                Color s = image.color;
                s.a = work_value;
                image.color = s;
                break;
            case State.IN_END:
                image.enabled = false;
                if (fadeMode != 0)
                {
                    fadeMode = 0;
                }
                state = State.NONE;
                break;
            case State.OUT_START:
                work_value = image.color.a;
                // The wipe gets as many frames as the alpha needs to reach 1. For example, from
                // alpha 0 at speed 0.1 that is ceil(1/0.1) = 10 frames, so the strips move 800/10
                // = 80 units per frame.
                if (fadeMode != 0) { startWipe((int)Mathf.Ceil((1 - work_value) / speed)); }
                state = State.OUT;
                break;
            case State.OUT:
                work_value += speed;
                if (fadeMode != 0) { wipeInMove(); }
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

	public static void FadeIn()
	{
		image.enabled = true;
        state = State.IN_START;
	}

	public static void FadeOut()
	{
		image.enabled = true;
        state = State.OUT_START;
	}

    /// <summary>
    /// フェードアウト完了チェック
    /// </summary>
    /// <returns>フェードアウト完了時は true を返す</returns>
	public static bool IsOutEnd()
	{
		if(state == State.OUT_END){
			return true;
		}
		return false;
	}

    /// <summary>
    /// Jumps straight to a visible, fully black image in OUT_END without animating.
    /// </summary>
    public static void FadeOutEnd()
    {
        image.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        image.enabled = true;
        state = State.OUT_END;
    }

	/// <summary>
	/// NONE also counts as finished, because IN_END turns into NONE on the following frame.
	/// </summary>
	public static bool IsInEnd()
	{
        if (state == State.IN_END || state == State.NONE)
		{
			return true;
		}
		return false;
	}

    public static void SetSpeed(float value)
    {
        speed = value;
    }

    public static float GetSpeed()
    {
        return speed;
    }

    /// <summary>
    /// Only checks whether some Start has picked up an image.
    /// </summary>
    public static bool IsCanUseFade()
    {
        if (image == null)
        {
            return false;
        }
        return true;
    }

    public static void SetFadeMode(int fade_mode)
    {
        fadeMode = fade_mode;
        fadeMode = 0;
    }

    /// <summary>
    /// Spawns the ten strips under rootObj with wipeTime at 0. Even strips start at x = -800 and
    /// odd strips at x = 800, each at y = i*128 - 640, which gives rows from -640 to 512.
    /// </summary>
    private void startWipe(int wipe_time)
    {
        wipeTimeMax = wipe_time;
        wipeTime = 0;
        wipeSpeed = wipeLength / (float)wipeTimeMax;
        GameObject obj;
        float wipePosX;
        wipePosX = wipeSpeed * wipeTime;
        prefab_resource = Resources.Load("Prefab/Wipe01") as GameObject;
        prefab_resource2 = Resources.Load("Prefab/Wipe02") as GameObject;
        for (int i = 0; i < 10; i++)
        {
            if (i% 2 == 0)
            {
                obj = Instantiate(prefab_resource) as GameObject;
                obj.transform.SetParent(rootObj.transform, false);
                obj.name = "wipe";
                obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(-800, (i*128)-640);
            }
            else
            {
                obj = Instantiate(prefab_resource2) as GameObject;
                obj.transform.SetParent(rootObj.transform, false);
                obj.name = "wipe";
                obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(wipeLength, (i * 128)-640);
            }
            wipeObj[i]=obj;
        }
    }
    private void restartWipe(int wipe_time)
    {
        wipeTimeMax = wipe_time;
        wipeTime = wipe_time;
        wipeSpeed = wipeLength / (float)wipeTimeMax;
    }

    /// <summary>
    /// Each call advances one frame. After wipeTimeMax calls both sets reach x = 0; for example,
    /// -800 + 10*80 = 0 and 800 - 10*80 = 0.
    /// </summary>
    private void wipeInMove()
    {
        wipeTime++;
        for (int i = 0; i < 10; i++)
        {
            if (wipeObj[i] != null)
            {
                RectTransform tobj = wipeObj[i].GetComponent<RectTransform>();
                if (i % 2 == 0)
                {
                    tobj.anchoredPosition = new Vector2(-800+(wipeTime * wipeSpeed), tobj.anchoredPosition.y);
                }
                else
                {
                    tobj.anchoredPosition = new Vector2(wipeLength-(wipeTime * wipeSpeed), tobj.anchoredPosition.y);
                }
            }
        }
    }
    /// <summary>
    /// Reverse of wipeInMove: counting wipeTime down moves the strips back toward their starting
    /// edges.
    /// </summary>
    private void wipeOutMove()
    {
        wipeTime--;

        for (int i = 0; i < 10; i++)
        {
            if (wipeObj[i] != null)
            {
                RectTransform tobj = wipeObj[i].GetComponent<RectTransform>();
                if (i % 2 == 0)
                {
                    tobj.anchoredPosition = new Vector2(-800 + (wipeTime * wipeSpeed), tobj.anchoredPosition.y);
                }
                else
                {
                    tobj.anchoredPosition = new Vector2(wipeLength - (wipeTime * wipeSpeed), tobj.anchoredPosition.y);
                }
            }
        }
    }
    /// <summary>
    /// Destroys the strips and clears their slots so that the null checks in the move methods skip
    /// them.
    /// </summary>
    private void wipeInClose()
    {
        for (int i = 0; i < 10; i++)
        {
            if (wipeObj[i] != null)
            {
                Destroy(wipeObj[i]);
                wipeObj[i] = null;
            }
        }
    }

}

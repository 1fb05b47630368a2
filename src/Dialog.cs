/*
 * Drives a pop-up dialog through a per-frame state machine. init parents it under a given
 * transform and sets READY. Show and Close only raise flags, and Update turns them into a scale-up
 * over about ten frames, an idle SHOW phase, and a matching scale-down. SetTextOnScrollView puts
 * the text into the scroll view, and its fitted height is copied into the scroll content when the
 * dialog opens, so it must be called before Show. After closing, the dialog either reaches DEATH
 * for its owner to remove or returns to INITED so it can be shown again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/** ダイアログの制御 */
public class Dialog : MonoBehaviour
{
    /// <summary>
    /// States in the order Update walks through them, one transition per frame at most.
    /// </summary>
    public enum State
    {
        NONE = 0,
        READY,
        INITED,
        OPEN_START,
        OPENING,
        OPEN_END,
        SHOW,
        CLOSE_START,
        CLOSING,
        CLOSE_END,
        DEATH,
    }
    public RectTransform frame_rt;  //ダイアログ
    public RectTransform scroll_view_rt;
    public RectTransform scroll_content_rt;
    public RectTransform positive_button_rt;
    public RectTransform negative_button_rt;

    private RectTransform rt;
    private RectTransform txt_rt;
    private State state;
    [SerializeField]
    private Text title_text = null;
    [SerializeField]
    private Text message_text = null;
    private Vector3 init_positive_button_pos;
    private Vector3 init_negative_button_pos;
    /// <summary>
    /// Bit flags: 0x1 is set once SetPositiveButton finds its button, and 0x2 once
    /// SetNegativeButton does; bits are only ever added.
    /// </summary>
    private int button_type = 0;
    /// <summary>
    /// Current uniform scale in the range 0 to 1, shared by the opening and closing animations.
    /// </summary>
    private float scale = 0;
    /// <summary>
    /// When true, the default button listeners close the dialog from SHOW; when false they do
    /// nothing.
    /// </summary>
    private bool is_auto_close = true;
    /// <summary>
    /// Chooses where CLOSE_END leads: DEATH when true, back to INITED when false.
    /// </summary>
    private bool is_auto_death = true;
    /// <summary>
    /// Set by Show and Close and cleared by Update once consumed, so a Show takes effect only in
    /// INITED, and a Close made during opening waits until SHOW.
    /// </summary>
    private bool is_show = false;
    private bool is_close = false;

    /// <summary>
    /// Must run before the first Update, because Update switches to DEATH while rt is unset. It
    /// requires a RectTransform on the same object.
    /// </summary>
    public void init(Transform parent_t)
    {
        rt = GetComponent<RectTransform>();
        rt.SetParent(parent_t);

        DefaultPositiveListener();
        DefaultNegativeListener();

        is_show = false;
        is_close = false;
        state = State.READY;
    }

    /// <summary>
    /// After this, rt is null, so the next Update forces DEATH; a second call does nothing.
    /// </summary>
    public void Remove()
    {
        if (rt != null){
            Destroy(rt.gameObject);
            rt = null;
        }
    }
    public void Update()
    {
        // A removed dialog is parked in DEATH, where the switch does nothing more.
        if (rt == null){
            state = State.DEATH;
        }
        
        switch (state)
        {
        case State.NONE:
            break;
        case State.READY:
            scale = 0;
            rt.localScale = new Vector3(scale, scale);
            state = State.INITED;
            break;
        case State.INITED:
            if (is_show)
            {
                // Makes the scroll content exactly as tall as the text so the scroll range fits
                // it; txt_rt must already exist from SetTextOnScrollView.
                Vector2 p = scroll_content_rt.sizeDelta;
                p.y = txt_rt.sizeDelta.y;
                scroll_content_rt.sizeDelta = p;
                state = State.OPEN_START;
                is_show = false;
            }
            break;
        case State.OPEN_START :
            // Scrolling and inertia stay off while the dialog scales, and the content is put back
            // at its origin.
            scroll_view_rt.GetComponent<ScrollRect>().vertical = false;
            scroll_view_rt.GetComponent<ScrollRect>().inertia = false;
            scroll_content_rt.anchoredPosition = Vector2.zero;
            state = State.OPENING;
            break;
        case State.OPENING:
            // Adding 0.1 per frame reaches 1 after about ten frames; the clamp stops float
            // rounding from overshooting the full size.
            scale += 0.1f;
            if (scale >= 1.0f)
            {
                scale = 1.0f;
                state = State.OPEN_END;
            }
            rt.localScale = new Vector3(scale, scale);
            break;
        case State.OPEN_END:
            // Puts the content back at its origin before scrolling is allowed again.
            scroll_content_rt.anchoredPosition = Vector2.zero;
            scroll_view_rt.GetComponent<ScrollRect>().inertia = true;
            scroll_view_rt.GetComponent<ScrollRect>().vertical = true;
            state = State.SHOW;
            break;
        case State.SHOW :
            if (is_close)
            {
                state = State.CLOSE_START;
                is_close = false;
            }
            break;
        case State.CLOSE_START :
            // The shrink always starts from full size.
            scale = 1.0f;
            state = State.CLOSING;
            break;
        case State.CLOSING :
            // Mirror of OPENING: about ten frames from 1 down to 0, clamped at 0.
            scale -= 0.1f;
            if (scale <= 0.0f)
            {
                scale = 0.0f;
                state = State.CLOSE_END;
            }
            rt.localScale = new Vector3(scale, scale);
            break;
        case State.CLOSE_END:
            if (is_auto_death){
                state = State.DEATH;
            }else{
                state = State.INITED;
            }
            break;
        case State.DEATH:
            break;
        }
    }

    /// <summary>
    /// Each call adds the listener on top of any already on the button, and a null listener only
    /// sets the flag; without a positive_button_rt nothing happens.
    /// </summary>
    public void SetPositiveButton(string btn_text, UnityEngine.Events.UnityAction listener = null)
    {
        if (positive_button_rt != null)
        {
            if (listener != null){
                var b = positive_button_rt.GetComponent<Button>();
                b.onClick.AddListener(listener);
            }
            button_type |= 0x1;
        }
    }
    public void SetNegativeButton(string btn_text, UnityEngine.Events.UnityAction listener = null)
    {
        if (negative_button_rt != null)
        {
            if (listener != null){
                var b = negative_button_rt.GetComponent<Button>();
                b.onClick.AddListener(listener);
            }
            button_type |= 0x2;
        }
    }

    /// <summary>
    /// Closes only from SHOW and only when auto close is on, going straight to CLOSE_START without
    /// the is_close flag.
    /// </summary>
    public void DefaultPositiveListener(){
        if (state == State.SHOW && is_auto_close){
            state = State.CLOSE_START;
        }
    }

    public void DefaultNegativeListener(){
        if (state == State.SHOW && is_auto_close){
            state = State.CLOSE_START;
        }
    }

    /// <summary>
    /// The text setters return quietly when the serialized Text is not assigned.
    /// </summary>
    public void SetTitle(string title)
    {
        if (title_text == null){
            return;
        }
        title_text.text = title;
    }

    public void SetTitleColor(Color color)
    {
        if (title_text == null){
            return;
        }
        title_text.color = color;
    }

    public void SetMessageColor(Color color)
    {
        if (message_text == null){
            return;
        }
        message_text.color = color;
    }

    /// <summary>
    /// Only raises a flag; the opening starts on the first Update that finds the dialog in INITED.
    /// </summary>
    public void Show()
    {
        is_show = true;
    }

    /// <summary>
    /// Only raises a flag, which is acted on once the dialog is in SHOW.
    /// </summary>
    public void Close()
    {
        is_close = true;
    }

    public State GetState()
    {
        return state;
    }

    public void SetAutoClose(bool is_auto)
    {
        is_auto_close = is_auto;
    }

    public void SetAutoDeath(bool is_auto)
    {
        is_auto_death = is_auto;
    }

    /// <summary>
    /// Builds a new Text child under the scroll content, 20 units narrower than the scroll view,
    /// using an Arial OS font at size 20. The ContentSizeFitter makes its height follow the text's
    /// preferred height, which INITED later copies to the content. Each call adds another child and
    /// points txt_rt at the newest one.
    /// </summary>
    public void SetTextOnScrollView(string text)
    {
        var go = new GameObject();
        go.name = "text";
        txt_rt = go.AddComponent<RectTransform>();
        txt_rt.SetParent(scroll_content_rt, false);
        Vector2 p = txt_rt.sizeDelta;
        p.x = scroll_view_rt.sizeDelta.x - 20;
        txt_rt.sizeDelta = p;
        Text txt = go.AddComponent<Text>();
        txt.text = text;
        txt.font = Font.CreateDynamicFontFromOSFont("Arial", 20);
        txt.fontSize = 20;
        txt.alignment = TextAnchor.MiddleLeft;
        txt.color = Color.black;
        ContentSizeFitter csf = go.AddComponent<ContentSizeFitter>();
        csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }
}

/*
 * Shows a pop-up window with a title and a scrollable message, opened and closed by scaling.
 * MakeWindow instantiates the prefab, and Awake caches the child objects and leaves the object
 * inactive with the window at scale zero. Callers set the text through Initialize or SetTitle and
 * SetMessage, then call In. Update grows the window and waits in SHOW_WAIT; after Out or a button
 * press it shrinks the window and deactivates the object. Callers can poll IsOpened and IsClosed.
 */
using UnityEngine;
using UnityEngine.UI;

public class InformationWindow : MonoBehaviour {
  public enum State
  {
    NONE,
    IN_START,
    IN,
    IN_END,

    SHOW_WAIT,

    OUT_START,
    OUT,
    OUT_END,
  }

  RectTransform rt;
  GameObject mask_obj;
  RectTransform window_rt;
  ScrollRect scroll_rect;
  RectTransform content_rt;
  Text title_text;
  Text message_text;
  Button button;
  RectTransform parent_rt;
  State state = State.NONE;
  private bool is_scroll_reset;

  /// <summary>
  /// あたらしいインフォメーションウインドウを生成する
  /// </summary>
  public static InformationWindow MakeWindow()
  {
    GameObject resource = Resources.Load("Prefab/InformationWindow") as GameObject;
    var new_obj = Instantiate(resource);
    return new_obj.GetComponent<InformationWindow>();
  }

	void Awake () {
    rt = (RectTransform)transform;
    // Children are found by fixed paths inside the prefab; if a name does not match, Find returns
    // null and these lines throw.
    mask_obj = rt.Find("Mask").gameObject;
    window_rt = (RectTransform)rt.Find("Window");
    scroll_rect = window_rt.Find("Scroll View").GetComponent<ScrollRect>();
    content_rt = (RectTransform)window_rt.Find("Scroll View/Viewport/Content");
    title_text = window_rt.Find("Title").GetComponent<Text>();
    message_text = content_rt.Find("Message").GetComponent<Text>();
    button = window_rt.Find("Button").GetComponent<Button>();
    button.onClick.AddListener(ButtonListener);


    window_rt.localScale = Vector3.zero;
    // Deactivating the object here stops Update until In turns it back on.
    gameObject.SetActive(false);
	}
	
	void Update () {
    // A pending scroll reset uses a whole frame. It sets the content height to the message's
    // fitted height and moves the content to anchoredPosition zero. The state machine then waits
    // until the next Update.
    if (is_scroll_reset)
    {
      if (message_text != null && content_rt != null)
      {
        var v = content_rt.sizeDelta;
        v.y = message_text.GetComponent<RectTransform>().sizeDelta.y;
        content_rt.sizeDelta = v;
        content_rt.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
      }

      is_scroll_reset = false;

      return;
    }

    switch (state)
    {
      case State.NONE:
        break;

      case State.IN_START:
        gameObject.SetActive(true);
        window_rt.localScale = Vector3.zero;
        state = State.IN;
        break;

      case State.IN:
        // Scale grows by 0.1 per Update, so the window reaches full size in about ten frames and
        // is then snapped to exactly one.
        window_rt.localScale = new Vector3(window_rt.localScale.x + 0.1f ,window_rt.localScale.y + 0.1f, 1);
        if (window_rt.localScale.x >= 1.0f)
        {
          window_rt.localScale = Vector3.one;
          state = State.IN_END;
        }
        break;

      case State.IN_END:
        // Turns back on the scrolling and inertia that SetMessage switched off while the text
        // changed.
        if (!scroll_rect.vertical)
        {
          scroll_rect.vertical = true;
          scroll_rect.inertia = true;
        }

        state = State.SHOW_WAIT;
        break;

      case State.SHOW_WAIT:
        break;

      case State.OUT_START:
        rt.localScale = Vector3.one;
        state = State.OUT;
        break;

      case State.OUT:
        window_rt.localScale = new Vector3(window_rt.localScale.x - 0.1f, window_rt.localScale.y - 0.1f, 1);
        if (window_rt.localScale.x <= 0.0f)
        {
          window_rt.localScale = Vector3.zero;
          state = State.OUT_END;
        }
        break;

      case State.OUT_END:
        gameObject.SetActive(false);
        state = State.NONE;
        break;
    }
	}

  public void Initialize(RectTransform i_parent_rt)
  {
    parent_rt = i_parent_rt;
  }

  public void Initialize(RectTransform i_parent_rt  , string i_title , string i_message)
  {
    Initialize(i_parent_rt);
    SetTitle(i_title);
    SetMessage(i_message);
  }

  public void SetTitle(string i_title)
  {
    if (title_text != null)
    {
      title_text.text = i_title;
    }
  }

  public void SetMessage(string i_message)
  {
    if (scroll_rect != null)
    {
      // Scrolling stays off until the opening animation reaches IN_END.
      scroll_rect.vertical = false;
      scroll_rect.inertia = false;
    }

    if (message_text != null)
    {
      message_text.GetComponent<ContentSizeFitter>().enabled = true;
      message_text.text = i_message;
    }

    if (content_rt != null)
    {
      content_rt.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }

    // Content height is applied on a later Update rather than here, once the enabled
    // ContentSizeFitter has sized the message.
    is_scroll_reset = true;
  }

  public void Release()
  {
  }

  public void In()
  {
    // Only a closed window can open, so calls made during an animation or while it is shown are
    // ignored. The object is parented under parent_rt only if it has no parent yet.
    if (state == State.NONE)
    {
      if (rt.parent == null)
      {
        rt.SetParent(parent_rt, false);
      }
      gameObject.SetActive(true);
      state = State.IN_START;
    }
  }

  public void Out()
  {
    // Closing is accepted only once the window is fully open, so Out and the button do nothing
    // mid-animation.
    if (state == State.SHOW_WAIT)
    {
      state = State.OUT_START;
    }
  }

  public bool IsClosed()
  {
    return state == State.NONE;
  }

  public bool IsOpened()
  {
    return state == State.SHOW_WAIT;
  }

  public void ButtonListener()
  {
    if (state == State.SHOW_WAIT)
    {
      state = State.OUT_START;
    }
  }
}

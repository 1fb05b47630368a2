/*
 * A UI tower segment that loads its sprite from Resources, based on its kind and a look id, and
 * exposes the position and size of its RectTransform. Init must run before any other call, because
 * it caches the RectTransform and Image components that ChangeImage and the position methods
 * dereference. ExeStop and ExeStart only toggle the flag that Update checks.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tower : MonoBehaviour {
	RectTransform rt = null;
	Image img = null;
	/// <summary>
	/// Holds the kind last passed to ChangeImage, and is NONE (the enum's zero value) before that.
	/// </summary>
	ImageType img_type;
	int id = -1;              // 見た目のID
	int idx = -1;             // 作成した番号

  bool is_exe_stop = false;

	public enum ImageType
	{
		NONE = 0,  // 表示用Image未設定
		BASE,      // 土台
		NORMAL,    // 通常
		CEILING,   // てっぺん
    MASK,      // マスク
	};

  //=============================================================================
  /**
   * コンストラクタ
   */
  //=============================================================================
  public Tower()
  {
  }

  //=============================================================================
  /**
   * 処理の停止
   */
  //=============================================================================
  public void ExeStop()
  {
    if (is_exe_stop == false)
    {
      is_exe_stop = true;
    }
    return;
  }

  //=============================================================================
  /**
   * 処理の再開
   */
  //=============================================================================
  public void ExeStart()
  {
    if (is_exe_stop == true)
    {
      is_exe_stop = false;
    }

    return;
  }

  void Start () {
	}
	
	void Update () {
    if (is_exe_stop == true)
    {
      return;
    }

	}

  //=============================================================================
  /**
   * 初期化
   */
  //=============================================================================
  public void Init(int i_id, int i_idx, ImageType i_img_type)
	{
		id = i_id;
		idx = i_idx;
		// GetPos, SetPos, GetSize and ChangeImage all use these cached components, so calling them
		// before Init hits null references.
		rt = GetComponent<RectTransform>();
		img = GetComponent<Image>();
    // id must already be assigned here, because ChangeImage formats it into the resource path.
    ChangeImage(i_img_type);
	}

	public int GetID()
	{
		return id;
	}
  public int GetIdx()
  {
    return idx;
  }
  public ImageType GetImageType()
  {
    return img_type;
  }

  public Vector2 GetPos()
  {
    return rt.anchoredPosition;
  }
  public void SetPos(Vector2 pos)
  {
    rt.anchoredPosition = pos;
  }
  public Vector2 GetSize()
  {
    return rt.sizeDelta;
  }

  public void ChangeImage(ImageType i_img_type)
  {
    string path = string.Empty;
    img_type = i_img_type;
    switch (img_type)
    {
      case ImageType.NONE:
        break;
      case ImageType.BASE:
        // The pad formats work like this: id 7 gives "images/TowerBase/tower_base007", NORMAL
        // gives "images/Tower/tower_0007" and CEILING gives "images/Tower/tower_0007top". Ids
        // wider than the pad print in full.
        path = string.Format("images/TowerBase/tower_base{0:000}",id);
        break;
      case ImageType.NORMAL:
        path = string.Format("images/Tower/tower_{0:0000}",id);
        break;
      case ImageType.CEILING:
        path = string.Format("images/Tower/tower_{0:0000}top",id);
        break;
      case ImageType.MASK:
        // MASK ignores id and always uses the fixed number 9999 in the NORMAL path pattern.
        path = string.Format("images/Tower/tower_{0:0000}", 9999);
        break;
    }

    // Resources.Load returns null when no sprite exists at the path, and the sprite is then
    // cleared.
    img.sprite = (Sprite)Resources.Load(path, typeof(Sprite));
  }
}

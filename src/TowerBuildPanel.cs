/*
 * A panel that shows how much material the next floor costs and, once the player has enough, lets
 * them hold a button to fill a gauge. Init sets the cost and the per-frame fill step and picks the
 * starting mode. Each frame, Update compares the player's material with the cost, moving between
 * NEXT_FLOOR, where the panel blinks, and CHARGE. button_down spawns a mask tower through
 * TowerManager and two temotte through TemotteManager, then starts charging, and button_up frees
 * them. While charging, Update grows the fill toward the cost, scales the gauge, keeps a charge
 * sound playing and reshuffles the temotte, and IsMax reports a full gauge.
 */
using UnityEngine;
using UnityEngine.UI;

public class TowerBuildPanel : MonoBehaviour
{
  /// <summary>
  /// Sets how many frames a full charge takes: add_value = cost / (60 * 1.0 / 2), so the gauge
  /// fills in 30 frames.
  /// </summary>
  const float GAGE_CHARGE_SECOND = 1.0f;
  const float DEFAULT_PANEL_Y = 800.0f;

  public RectTransform rt = null;
  public RectTransform next_rt = null;  // 次の階までのmaterial表示
  public RectTransform build_rt = null; // 階を建てるときのmaterial表示
  public FontManager fm = null;
  public FontManager number_fm = null;  // NEXT用
  public RectTransform gage = null;
  public Button button = null;
  bool is_exe_stop = false;
  /// <summary>
  /// Holds the id returned by playSE. It is 0 when no charge sound is tracked and is reset when not
  /// charging, so the next hold starts a fresh sound.
  /// </summary>
  uint se_assign_id = 0;

  public enum Mode
  {
    NONE = 0,
    NEXT_FLOOR,  // 次の階まで
    CHARGE,      // buildに使うmaterial貯まっている状態
  };
  /// <summary>
  /// Defaults to NONE until Init, and Update, Show and IsShow do nothing for NONE.
  /// </summary>
  Mode mode;
  int flash_cnt = 0;
  bool is_charge = false;
  int next_build_num = 0;
  /// <summary>
  /// Gauge fill in material units, kept between 0 and next_build_num.
  /// </summary>
  float value = 0.0f;
  float add_value = 0.0f;
  /// <summary>
  /// Once set, this stays true until Init runs again, which blocks button_down and freezes the
  /// gauge at full.
  /// </summary>
  bool is_max_charge = false;

  Tower[] tower_mask = null;
  TemotteBase[] build_temottes = null;
  /// <summary>
  /// Flipped on each UpdateTemottePos call, so the two temotte swap sides of the mask every time.
  /// </summary>
  bool is_dir_reverse = false;
  int update_wait = 0;

  //=============================================================================
  /**
   * コンストラクタ
   */
  //=============================================================================
  public TowerBuildPanel()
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


  // Use this for initialization
  void Start()
  {
  }

  // Update is called once per frame
  void Update()
  {
    if (is_exe_stop == true)
    {
      return;
    }

    switch (mode)
    {
      case Mode.NEXT_FLOOR:
        if (UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()) >= next_build_num)
        {
          ChangeMode(Mode.CHARGE);
          Show();
        }
        else
        {
          // Blinks the cost display: hidden at frame 30, shown again at 60 and restarted, giving a
          // 60-frame cycle.
          flash_cnt += 1;
          if (flash_cnt == 30)
          {
            Hide();
          }
          else if (flash_cnt == 60)
          {
            Show();
            flash_cnt = 0;
          }
        }
        break;

      case Mode.CHARGE:
        // If material drops below the cost while in CHARGE, the panel falls back to the cost
        // display.
        if (UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()) < next_build_num)
        {
          ChangeMode(Mode.NEXT_FLOOR);
          Show();
        }
        else
        {
          if (is_charge == false)
          {
            if (is_max_charge == false)
            {
              // Without the button held, the gauge is emptied every frame unless already full, so
              // letting go loses partial progress.
              gage.localScale = new Vector2(0.0f, 1.0f);
            }
            se_assign_id = 0;
          }
          else
          {
            if (is_max_charge == false)
            {
              value += add_value;
              // When compMaterial reports a negative result, value is clamped down to the material
              // held, truncated to an integer, so the gauge cannot pass what the player owns.
              if (UserParameter.Instance.compMaterial(UserParameter.Instance.GetEntry(), value) < 0)
              {
                value = (int)UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry());
              }
              // With cost 90, add_value is 3, and value reaches 90 and locks at max on frame 30.
              if (value >= next_build_num)
              {
                value = next_build_num;
                is_max_charge = true;
              }
              // Starts the sound again whenever the previous play has finished, so it repeats for
              // as long as charging continues.
              if (se_assign_id == 0 || !SoundManager.Instance.isPlayingSe(se_assign_id))
              {
                se_assign_id = SoundManager.Instance.playSE(SoundDefine.SE_TOWER_CHARGE);
              }
              // Guards the ratio below against division by zero when the cost is 0.
              if (next_build_num <= 0)
              {
                gage.localScale = new Vector2(0.0f, 1.0f);
              }
              else
              {
                float ratio = value / (float)next_build_num;
                gage.localScale = new Vector2(ratio, 1.0f);

                // temotte位置更新
                // 毎フレームだと粒度が細かすぎるので、間隔を空けて更新する
                if (update_wait > 3)
                {
                  UpdateTemottePos();
                  update_wait = 0;
                }
                else
                {
                  update_wait += 1;
                }
              }
            }
            else
            {
              se_assign_id = 0;
            }
          }
        }
        break;
    }
  }

  // 初期化
  public void Init(int next_num)
  {
    next_build_num = next_num;
    // The step is computed before the negative check, and a negative cost then forces both the
    // cost and the step to 0.
    add_value = (float)next_build_num / (60.0f * GAGE_CHARGE_SECOND / 2.0f);
    if (next_build_num < 0)
    {
      add_value = 0.0f;
      next_build_num = 0;
    }
    flash_cnt = 0;
    is_max_charge = false;
    is_charge = false;
    value = 0.0f;

    fm.Initialize(11, 50, Vector2.zero, FontManager.DispState.CENTER);
    fm.SetFontColor(2);
    number_fm.Initialize(10, 30, Vector2.zero, FontManager.DispState.CENTER);
    number_fm.SetFontColor(2);
    // Uses the same comparison as Update, so the panel opens in the mode that Update would choose.
    if (UserParameter.Instance.GetEntry().game_material >= next_build_num)
    {
      ChangeMode(Mode.CHARGE);
    }
    else
    {
      ChangeMode(Mode.NEXT_FLOOR);
    }

    UpdateNumber();
    SetDefaultPos();
  }

  public void Release()
  {
    ReleaseBuildTemotte();
    ReleaseTowerMask();
  }

  //=============================================================================
  /**
   * 建てる場所を明示するマスク
   * →土台が出来ていない場合は土台をマスクとして作る
   */
  //=============================================================================
  void MakeTowerMask()
  {
    // With only the base built, a single mask is placed at the base height. Otherwise the loop
    // bound of Length-1 fills only slot 0, and slot 1 stays null.
    Tower top_tower = TowerManager.Instance.GetTopTowerObject();
    // Previous masks are destroyed first, so repeated presses do not pile up towers.
    ReleaseTowerMask();
    tower_mask = new Tower[2];

    if (top_tower.GetImageType() == Tower.ImageType.BASE)
    {
      // 土台が出来ていない場合→土台をマスクとして使用
      tower_mask[0] = TowerManager.Instance.MakeTower(1, true);
      tower_mask[0].ChangeImage(Tower.ImageType.MASK);
      Vector2 pos = top_tower.GetPos();
      pos.y = TowerManager.TOWER_ADD_BASE_Y;
      tower_mask[0].SetPos(pos);
    }
    else
    {
      // それ以外→マスク用のタワーを作る
      for (int i = 0; i < tower_mask.Length-1; i++)
      {
        tower_mask[i] = TowerManager.Instance.MakeTower(top_tower.GetIdx() + i, true);
        tower_mask[i].ChangeImage(Tower.ImageType.MASK);
        Vector2 pos = top_tower.GetPos();
        if (i == 1)
        {
          pos.y += top_tower.GetSize().y;  // 2段目はyを上げる
        }
        tower_mask[i].SetPos(pos);
      }
    }
  }

  void ReleaseTowerMask()
  {
    // Null slots are skipped, which covers the unused second mask slot.
    if (tower_mask == null) return;
    for (int i = 0; i < tower_mask.Length; i++)
    {
      if (tower_mask[i] != null)
      {
        Destroy(tower_mask[i].gameObject);
      }
    }
  }

  //=============================================================================
  /**
   * 建てる前temotte作成
   */
  //=============================================================================
  void MakeBuildTemotte()
  {
    // Previous temotte are released first, so a second press does not leave duplicates.
    ReleaseBuildTemotte();
    build_temottes = new TemotteBase[2];
    // 通常型作成
    // IDは固定
    build_temottes[0] = TemotteManager.MakeTemotte(false, 30, 1, null, null);
    build_temottes[1] = TemotteManager.MakeTemotte(false, 31, 2, null, null);

    // Positions come from tower_mask[0], so MakeTowerMask must run before this, which is the order
    // button_down uses.
    UpdateTemottePos();
  }

  void ReleaseBuildTemotte()
  {
    if (build_temottes == null) return;
    for (int i = 0; i < build_temottes.Length; i++)
    {
      if (build_temottes[i] != null)
      {
        TemotteManager.ReleaseTemotte(build_temottes[i]);
      }
    }
  }

  void UpdateTemottePos()
  {
    for (int i = 0; i < build_temottes.Length; i++)
    {
      Vector2 pos = tower_mask[0].GetPos();
      Vector2 size = tower_mask[0].GetSize();

      if (is_dir_reverse == false)
      {
        if (i == 0)
        {
          // For a mask 200 wide at x=0, temotte 0 lands in [-100,0] and temotte 1 in [0,100], and
          // the next call swaps the ranges.
          pos.x += Random.Range(-size.x / 2.0f, 0.0f);
        }
        else if (i == 1)
        {
          pos.x += Random.Range(0.0f, +size.x / 2.0f);
        }
      }
      else
      {
        if (i == 0)
        {
          pos.x += Random.Range(0.0f, +size.x / 2.0f);
        }
        else if (i == 1)
        {
          pos.x += Random.Range(-size.x / 2.0f, 0.0f);
        }
      }
      // The height is picked anywhere within the mask's own height.
      pos.y += Random.Range(0.0f, size.y);
      build_temottes[i].SetPos(pos);
      // A temotte left of x=0 is mirrored horizontally, and both are scaled to 0.3.
      if (pos.x < 0.0f)
      {
        build_temottes[i].GetComponent<RectTransform>().localScale = new Vector3(-0.3f, 0.3f, 1.0f);
      }
      else
      {
        build_temottes[i].GetComponent<RectTransform>().localScale = new Vector3(0.3f, 0.3f, 1.0f);
      }
    }
    is_dir_reverse = !is_dir_reverse;
  }

  //=============================================================================
  /**
   * 建築数値更新
   */
  //=============================================================================
  public void UpdateNumber()
  {
    // The "#,0" format adds thousands separators, so 12345 becomes "12,345" and 0 stays "0".
    fm.SetFigureString(string.Format("{0:#,0}", next_build_num));
  }

  //=============================================================================
  /**
   * モード変更
   */
  //=============================================================================
  public void ChangeMode(Mode i_mode)
  {
    mode = i_mode;
    switch (mode)
    {
      case Mode.NEXT_FLOOR:
        flash_cnt = 0;
        UpdateNumber();
        break;

      case Mode.CHARGE:
        // Entering CHARGE always restarts the fill from empty.
        value = 0.0f;
        if (next_build_num <= 0)
        {
          gage.localScale = new Vector3(0.0f,1.0f,1.0f);
        }
        else
        {
          gage.localScale = new Vector3(value / next_build_num,1.0f,1.0f);
        }

        // The cost is also written to number_fm, which the build view uses.
        number_fm.SetFigureString(string.Format("{0:#,0}", next_build_num));
        break;
    }
  }

  // デフォルトの位置に移動する
  public void SetDefaultPos()
  {
    rt.anchoredPosition = new Vector2(0.0f, DEFAULT_PANEL_Y);
  }

  //=============================================================================
  /**
   * パネル全体位置設定
   */
  //=============================================================================
  public void SetPos(Vector2 pos)
  {
    rt.anchoredPosition = pos;
  }

  //=============================================================================
  /**
   * パネル全体位置オフセット設定
   */
  //=============================================================================
  public void SetPosOffset(Vector2 pos)
  {
    Vector2 cur_pos = rt.anchoredPosition;
    cur_pos += pos;
    rt.anchoredPosition = cur_pos;
  }

  public Mode GetMode()
  {
    return mode;
  }

  public bool IsCharge()
  {
    return is_charge;
  }

  public bool IsMax()
  {
    return is_max_charge;
  }

  public void Show()
  {
    switch (mode)
    {
      case Mode.NEXT_FLOOR:
        next_rt.gameObject.SetActive(true);
        build_rt.gameObject.SetActive(false);
        break;

      case Mode.CHARGE:
        next_rt.gameObject.SetActive(false);
        build_rt.gameObject.SetActive(true);
        break;
    }
  }

  public void Hide()
  {
    next_rt.gameObject.SetActive(false);
    build_rt.gameObject.SetActive(false);
    // Because the NEXT_FLOOR blink calls this, any build temotte are released when the panel
    // blinks off.
    ReleaseBuildTemotte();
  }

  public bool IsShow()
  {
    bool ret = true;
    switch (mode)
    {
      case Mode.NEXT_FLOOR:
        // Only the child view that the current mode uses is checked.
        return (next_rt.gameObject.activeSelf == ret);

      case Mode.CHARGE:
        return (build_rt.gameObject.activeSelf == ret);
    }
    return false;
  }

  public void button_down()
  {
    if (is_exe_stop == true)
    {
      return;
    }

    // Presses are ignored outside CHARGE or once the gauge is full.
    if (mode != Mode.CHARGE)
    {
      return;
    }
    if (is_max_charge)
    {
      return;
    }

    // Only the first press starts a charge, and repeated down events while holding are ignored.
    if (is_charge == false)
    {
      MakeTowerMask();
      MakeBuildTemotte();
      update_wait = 0;
      is_charge = true;
      value = 0.0f;
    }
  }

  public void button_up()
  {
    // Releasing frees the mask and temotte. value is left as is, but Update empties the gauge on
    // the next frame unless it is full.
    if (is_charge == true)
    {
      ReleaseBuildTemotte();
      ReleaseTowerMask();
      is_charge = false;
    }
  }
}

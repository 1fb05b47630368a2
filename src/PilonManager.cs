/*
 * Builds and keeps up to date up to six PilonArea UI objects under one parent, driven by the three
 * stay IDs read from UserParameter. Stay slot i feeds a left area (position i) and a right area
 * (position i+3), and only one area of each pair keeps the servant, sheet and timer. Initialize
 * stores the parent, clears it and builds the areas. UpdateChange re-reads the IDs and rebuilds
 * only when they differ. UpdateTimer redraws the countdowns that the build registered per slot,
 * and each build also stores the left and right x limits returned by GetLimitLeftX and
 * GetLimitRightX.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PilonManager {
    /// <summary>
    /// Every area is an instance of this one prefab, loaded from Resources each time and then
    /// shaped by size and servant flags.
    /// </summary>
    private const string PREFAB_PATH = "Prefab/PilonArea";
    /// <summary>
    /// Three positions on the left (0 to 2, named AreaL01 to AreaL03) and three on the right (3 to
    /// 5, AreaR01 to AreaR03).
    /// </summary>
    private const int PILON_AREA_MAX = 6;
    /// <summary>
    /// Anchored x of the outermost area on each side; the left side uses its negative, and the
    /// inner areas use fixed values.
    /// </summary>
    private const float BASE_POS_X = 1152f;

    /// <summary>
    /// Container every area is parented to; Release destroys all of its descendants, so nothing
    /// else placed under it survives a rebuild.
    /// </summary>
    static Transform t_parent = null;

    /// <summary>
    /// Horizontal limits set at the end of every build from how many areas were placed: index 0 is
    /// the left limit, index 1 the right, and either is 0 when its side has no area.
    /// </summary>
    static float[] wall_x = new float[2];

	/// <summary>
	/// Stay IDs of the three slots; only 18, 19 and 20 make the build create the slot's pair of
	/// areas.
	/// </summary>
	static int[] stay_servent_ids = new int[3];
    /// <summary>
    /// Picks the side that shows slot 0's servant: 2 puts it on the right area, any other value on
    /// the left. UpdateChange sets 0 when slot 0 is empty and swaps 1 and 2 when the number of
    /// filled slots drops.
    /// </summary>
    static int first_servent_dir = 1;

    /// <summary>
    /// Indexed by stay slot (pos_no % 3); only the area of a pair that shows its servant registers
    /// here, and Release empties both arrays.
    /// </summary>
    static RectTransform[] timer_rt = new RectTransform[3];
    static Image[] timer_little_img = new Image[3];

    public static void Initialize(Transform i_t_parent) {
        t_parent = i_t_parent;

        // Needs t_parent already stored, because it walks that parent's descendants.
        Release();

        wall_x[0] = wall_x[1] = 0;

        //　ユーザーのパイロンエリア情報に応じたアセットをインスタンスシーン上に生成
        MakePilonAreaFromUserData();
    }

    /// <summary>
    /// Remaining time per slot is one day minus the time elapsed on the server clock since that
    /// slot's area change date. Example: a change at 10:00 and server time 13:30 leave 20:30, drawn
    /// as "20:30".
    /// </summary>
    public static void UpdateTimer() {
        DateTime now_time = DateTime.Now;
        TimeSpan ts;
        FontManager fm;

        //　後方の従者パイロン
        for (int i=0; i<3; i++) {
            // A slot is empty when no shown area registered a timer for it, such as a slot whose
            // ID is not 18 to 20.
            if (timer_rt[i] == null) continue;

            // Slot i reads the i-th change date, matching the pos_no % 3 index its timer was
            // stored under.
            if (i == 0) now_time = UserParameter.Instance.getAreaChange1Date();
            else if (i == 1) now_time = UserParameter.Instance.getAreaChange2Date();
            else if (i == 2) now_time = UserParameter.Instance.getAreaChange3Date();

			ts = TimeSpan.FromDays(1f).Subtract(SE.NetClient.ServerControl.Instance.ServerTime.Subtract(now_time));

            fm = timer_rt[i].GetComponent<FontManager>();
            // A negative TimeSpan has all its parts at or below zero, so these checks pass only
            // for a span of zero or more; once time runs out the timer keeps its last state.
            if (fm != null && ts.Days >= 0 && ts.Hours >= 0 && ts.Minutes >= 0 && ts.Seconds >= 0) {
                // With under one minute left only the small image is turned on; the text keeps its
                // last value.
                if (ts.Days == 0 && ts.Hours == 0 && ts.Minutes == 0) {
                    if (!timer_little_img[i].enabled) timer_little_img[i].enabled = true;
                } else {
                    if (timer_little_img[i].enabled) timer_little_img[i].enabled = false;

                    // Only hours and minutes are drawn; whole days in the span are not part of the
                    // text.
                    fm.SetFigureString(string.Format("{0:00}:{1:00}", ts.Hours, ts.Minutes));
                }
            }
        }
    }

    /// <summary>
    /// Callers index the returned array 0 to 2, so it must hold at least three entries.
    /// </summary>
    public static void UpdateChargeDateFromUserParameter() {
        stay_servent_ids = UserParameter.Instance.getAreaChangeChar();
    }

    /// <summary>
    /// Timers are redrawn on every call; a full rebuild and a true result follow only when one of
    /// the three IDs differs.
    /// </summary>
    public static bool UpdateChange() {
		//　ユーザーのパイロンの状況を更新
		//　変更がなかった場合にはfalseを返す
		int[] stay_servent_ids_current = stay_servent_ids;

		int i_num_curr = 0;
		int i_num_next = 0;

		UpdateTimer();
		UpdateChargeDateFromUserParameter();

		if (stay_servent_ids_current[0] != stay_servent_ids[0]
			|| stay_servent_ids_current[1] != stay_servent_ids[1]
			|| stay_servent_ids_current[2] != stay_servent_ids[2])
		{
            // With slot 0 empty the direction becomes 0, which the build handles the same as 1.
            if (stay_servent_ids[0] == 0) first_servent_dir = 0;
            else {
                for (int i=0; i<3; i++) {
                    if (stay_servent_ids_current[i] != 0) ++i_num_curr;
                    if (stay_servent_ids[i] != 0) ++i_num_next;
                }

                // Only a drop in filled slots swaps the side. Going from three filled to two with
                // direction 1 gives 2, so slot 0's servant moves from the left area to the right
                // one.
                if (i_num_curr > i_num_next) {
                    if (first_servent_dir == 1) first_servent_dir = 2;
                    else if (first_servent_dir == 2) first_servent_dir = 1;
                    else first_servent_dir = 1;
                }
            }

            //　ユーザーのパイロンエリア情報に応じたアセットを1から生成する
            MakePilonAreaFromUserData();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds all areas from scratch: Release clears the parent, the IDs are re-read, then
    /// positions 0 to 5 are tried in order. Placement counts only the areas actually made, so left
    /// areas fill outside-in without holes when slots are empty, and the right side does the same
    /// without mirroring.
    /// </summary>
    public static void MakePilonAreaFromUserData() {
        GameObject go;
        RectTransform rt;
        RectTransform child_rt = null;
        int cnt_l, cnt_r;
        Vector2 apos;
        Vector3 scale;

        int servent_id;
        int side_img_no;
        int size;

        int stay_serv_idx;
        bool is_nonnull;
        bool is_rightdir = false;

        cnt_l = cnt_r = 0;

        Release();

        UpdateChargeDateFromUserParameter();

        //　繰り返し同じ処理で従者パイロンの生成を行う
        //　引数は従者ID、左右どちら方面の背景画風にして、生成位置は何番か、引数はいるか
        for (int i = 0; i < PILON_AREA_MAX; ++i) {
            // Positions i and i+3 share a slot, so each stay ID yields one left and one right
            // area.
            stay_serv_idx = i % 3;
            switch (stay_servent_ids[stay_serv_idx]) {
            case 18:
                servent_id = 31;
                side_img_no = 0;
                break;
            case 19:
                servent_id = 32;
                side_img_no = 1;
                break;
            case 20:
                servent_id = 33;
                side_img_no = 2;
                break;
            default:
                servent_id = 0;
                side_img_no = 0;
                break;
            }

            //　従者が駐機していない場合は作成しない
            if (servent_id < 31 || 33 < servent_id) continue;

            // Positions 1 and 5 use the larger size 3 layout; all others use size 2.
            if (i == 1 || i == 5) size = 3;
            else size = 2;

            //　スタート時の左向き・右向きは以下とし、それに代入する
            //　後方パイロン：左、右　前方パイロン：右、左　となっている
            if (stay_serv_idx == 0) {
                if (first_servent_dir == 2) {
                    if (i < 3) is_rightdir = false;
                    else is_rightdir = true;
                } else {
                    if (i < 3) is_rightdir = true;
                    else is_rightdir = false;
                }
            }

            if (is_rightdir) is_nonnull = true;
            else is_nonnull = false;

            is_rightdir = !is_rightdir;

            // is_nonnull decides whether this area keeps its servant, sheet and timer.
            go = MakePilonArea(servent_id, side_img_no, i, size, is_nonnull);

            // A null return means MakePilonArea rejected its arguments or had no parent; such an
            // area does not count toward the placement below.
            if (go == null) continue;
            rt = go.GetComponent<RectTransform>();

            apos = rt.anchoredPosition;

            // Example: with slots 0 and 2 filled, the left areas from i 0 and 2 land at -1152 and
            // -768, and cnt_l ends at 2.
            if (i < 3) {
                if (cnt_l == 0) apos.x = -BASE_POS_X;
                else if (cnt_l == 1) apos.x = -768;
                else if (cnt_l == 2) apos.x = -512;

                // A negative x scale mirrors the whole left area horizontally.
                scale = rt.localScale;
                scale.x = -1f;
                rt.localScale = scale;

                // The timer is flipped a second time so that, inside the mirrored parent, its
                // digits read the normal way round.
                foreach (RectTransform irt in rt.GetComponentsInChildren<RectTransform>()) {
                    if (irt.gameObject.name == "PilonTimer") {
                        child_rt = irt;
                        break;
                    }
                }

                if (child_rt != null) {
                    scale = child_rt.localScale;
                    scale.x = -1f;
                    child_rt.localScale = scale;
                }

                ++cnt_l;
            } else {
                if (cnt_r == 0) apos.x = BASE_POS_X;
                else if (cnt_r == 1) apos.x = 896f;
                else if (cnt_r == 2) apos.x = 512f;

                ++cnt_r;
            }

            rt.anchoredPosition = apos;
        }

        // The limit follows the count of placed areas: two left areas give -576, none gives 0.
        if (cnt_l == 0) wall_x[0] = 0;
        else if (cnt_l == 1) wall_x[0] = -960f;
        else if (cnt_l == 2) wall_x[0] = -576f;
        else if (cnt_l == 3) wall_x[0] = -320f;

        // Two right areas give 704 and three give 320.
        if (cnt_r == 0) wall_x[1] = 0;
        else if (cnt_r == 1) wall_x[1] = 960f;
        else if (cnt_r == 2) wall_x[1] = 704f;
        else if (cnt_r == 3) wall_x[1] = 320f;
    }

    //　パイロンエリアのアセット作成ロジック
    static GameObject MakePilonArea(int servent_id, int side_img_no, int pos_no, int size, bool is_servent_appear) {
        // Returns null before loading anything when the position is outside 0 to 5, the parent is
        // missing, or the size is not 2 or 3.
        if (pos_no < 0 || PILON_AREA_MAX <= pos_no) return null;

        //　引数はパラメータが範囲外だった場合には実行しない
        if (t_parent == null) return null;

        if (size < 2 || 3 < size) return null;

        GameObject go_clone;
        GameObject go;

        RectTransform rt_timer = null;
        RectTransform rt_little = null;
        RectTransform obj_servent_sheet = null;
        RectTransform obj_ugrd_01 = null, obj_ugrd_02 = null;

        RectTransform[] obj_guard = new RectTransform[4];
        RectTransform obj_dgrd_01 = null, obj_dgrd_02 = null;
        RectTransform pilon_servent = null;

        string ob_name = string.Empty;
        Animator anime = null;
        Vector2 apos;
        FontManager fm;

        string path = string.Empty;

        switch (pos_no) {
        case 0:
            ob_name = "AreaL01";
            break;
        case 1:
            ob_name = "AreaL02";
            break;
        case 2:
            ob_name = "AreaL03";
            break;
        case 3:
            ob_name = "AreaR01";
            break;
        case 4:
            ob_name = "AreaR02";
            break;
        case 5:
            ob_name = "AreaR03";
            break;
        }

        //　既にあったら削除する
        foreach (RectTransform irt in t_parent.GetComponentsInChildren<RectTransform>()) {
            if (irt.gameObject.name == ob_name) {
                UnityEngine.Object.Destroy(irt.gameObject);
                break;
            }
        }
        
        //　新たに生成する
        go = Resources.Load(PREFAB_PATH) as GameObject;
        go_clone = UnityEngine.Object.Instantiate(go);
        // Passing false keeps the prefab's local layout instead of its world position under the
        // new parent.
        go_clone.transform.SetParent(t_parent, false);

        //　生成後、名前(hierarchy上表示)を変更する
        go_clone.name = ob_name;

        // Children are matched by name; a name the prefab lacks leaves its reference null, and the
        // null checks below skip it.
        foreach (RectTransform irt in go_clone.GetComponentsInChildren<RectTransform>()) {
            if (irt.gameObject.name == "PilonTimer") {
                rt_timer = irt;
            } else if (irt.gameObject.name == "LittleImage") {
                rt_little = irt;
            } else if (irt.gameObject.name == "ServentSheet") {
                obj_servent_sheet = irt;
            } else if (irt.gameObject.name == "UGuard01") {
                obj_ugrd_01 = irt;
            } else if (irt.gameObject.name == "UGuard02") {
                obj_ugrd_02 = irt;
            } else if (irt.gameObject.name == "Guard01") {
                obj_guard[0] = irt;
            } else if (irt.gameObject.name == "Guard02") {
                obj_guard[1] = irt;
            } else if (irt.gameObject.name == "Guard03") {
                obj_guard[2] = irt;
            } else if (irt.gameObject.name == "Guard04") {
                obj_guard[3] = irt;
            } else if (irt.gameObject.name == "DGuard01") {
                obj_dgrd_01 = irt;
            } else if (irt.gameObject.name == "DGuard02") {
                obj_dgrd_02 = irt;
            } else if (irt.gameObject.name == "Servent") {
                pilon_servent = irt;
            }
        }

        //　体格差の考慮＋あぶれた時は非表示（未配置時も）
        if (servent_id == 0 || is_servent_appear == false) {
            if (rt_timer != null) {
                UnityEngine.Object.Destroy(rt_timer.gameObject);
            }
            if (obj_servent_sheet != null) {
                UnityEngine.Object.Destroy(obj_servent_sheet.gameObject);
            }
            if (pilon_servent != null) {
                //従者を探して破壊
                UnityEngine.Object.Destroy(pilon_servent.gameObject);
            }
        }

        // Size 2 removes the second upper and lower guards and puts the first ones at x -32. Size
        // 3 keeps all four, with the first at -64 and the second at 96.
        if (size == 2) {
            //　体格差が小さい場合
            //　上下のガードを無効に
            if (obj_ugrd_02 != null) {
                UnityEngine.Object.Destroy(obj_ugrd_02.gameObject);
            }
            if (obj_dgrd_02 != null) {
                UnityEngine.Object.Destroy(obj_dgrd_02.gameObject);
            }

            //　下のガードを幅32に
            if (obj_ugrd_01 != null) {
                apos = obj_ugrd_01.anchoredPosition;
                apos.x = -32f;
                obj_ugrd_01.anchoredPosition = apos;
            }
            if (obj_dgrd_01 != null) {
                apos = obj_dgrd_01.anchoredPosition;
                apos.x = -32f;
                obj_dgrd_01.anchoredPosition = apos;
            }

            if (servent_id != 0 && is_servent_appear) {
                if (rt_timer != null) {
                    apos = rt_timer.anchoredPosition;
                    apos.x = -33f;
                    apos.y = 123f;
                    rt_timer.anchoredPosition = apos;

                    // Both areas of a slot would write this same entry; the one that shows the
                    // servant is the one that reaches this line.
                    timer_rt[pos_no % 3] = rt_timer;
                    timer_little_img[pos_no % 3] = rt_little.GetComponent<Image>();

                    fm = timer_rt[pos_no % 3].GetComponent<FontManager>();
                    if (fm != null) {
                        fm.Initialize(5, 32);
                        fm.SetFontColor(FontManager.FONT_COLOR.DARK_BLUE);
                    }
                }
                // The sheet and servant sit at x -48 in the size 2 layout and at 16 in size 3.
                if (obj_servent_sheet != null) {
                    apos = obj_servent_sheet.anchoredPosition;
                    apos.x = -48f;
                    obj_servent_sheet.anchoredPosition = apos;
                }
                if (pilon_servent != null) {
                    apos = pilon_servent.anchoredPosition;
                    apos.x = -48f;

                    pilon_servent.anchoredPosition = apos;
                }
            }
        } else {
            //　大きい場合
            //　下のガードを幅64に
            if (obj_ugrd_01 != null) {
                apos = obj_ugrd_01.anchoredPosition;
                apos.x = -64f;
                obj_ugrd_01.anchoredPosition = apos;
            }
            if (obj_dgrd_01 != null) {
                apos = obj_dgrd_01.anchoredPosition;
                apos.x = -64f;
                obj_dgrd_01.anchoredPosition = apos;
            }

            //　上のガードの位置ズレ防止ため、位置を右に96ずらす
            if (obj_ugrd_02 != null) {
                apos = obj_ugrd_02.anchoredPosition;
                apos.x = 96f;
                obj_ugrd_02.anchoredPosition = apos;
            }
            if (obj_dgrd_02 != null) {
                apos = obj_dgrd_02.anchoredPosition;
                apos.x = 96f;
                obj_dgrd_02.anchoredPosition = apos;
            }
        
            if (servent_id != 0 && is_servent_appear) {
                if (rt_timer != null) {
                    apos = rt_timer.anchoredPosition;
                    apos.x = -33f;
                    apos.y = 123f;
                    rt_timer.anchoredPosition = apos;

                    timer_rt[pos_no % 3] = rt_timer;
                    timer_little_img[pos_no % 3] = rt_little.GetComponent<Image>();

                    fm = timer_rt[pos_no % 3].GetComponent<FontManager>();
                    if (fm != null) {
                        fm.Initialize(5, 32);
                        fm.SetFontColor(FontManager.FONT_COLOR.DARK_BLUE);
                    }
                }
                if (obj_servent_sheet != null) {
                    apos = obj_servent_sheet.anchoredPosition;
                    apos.x = 16f;
                    obj_servent_sheet.anchoredPosition = apos;
                }
                if (pilon_servent != null) {
                    apos = pilon_servent.anchoredPosition;
                    apos.x = 16f;

                    pilon_servent.anchoredPosition = apos;
                }
            }
        }

        //　画像をセット

        if (side_img_no == 0) path = "images/MainMap/obj_line_pylon";
        else if (side_img_no == 1) path = "images/MainMap/obj_line_light";
        else if (side_img_no == 2) path = "images/MainMap/obj_line_const";
        Sprite line_sprite = Resources.Load<Sprite>(path);

        for (int j=0; j<obj_guard.Length; j++) {
            if (obj_guard[j] != null) {
                obj_guard[j].GetComponent<Image>().sprite = line_sprite;
            }
        }

        //　敢えてアニメータの参照はFor文外でやる
        if (servent_id != 0 && is_servent_appear) {
            if (pilon_servent != null) {
                anime = pilon_servent.GetComponent<Animator>();
            }
            if (anime != null) {
                // For servent_id 31 this yields "Animation/Temotte/sc0031/sc0031"; D4 pads the ID
                // to four digits.
                string servent_anime_path = String.Format("Animation/Temotte/sc{0:D4}/sc{1:D4}", servent_id, servent_id);
                    
                //　従者のアニメーターを再生
                anime.runtimeAnimatorController = GameObject.Instantiate (Resources.Load(servent_anime_path)) as RuntimeAnimatorController;
                anime.Play("a");
            }
        }

        // Returned even when the servant parts were removed, so the caller still positions and
        // mirrors it.
        return go_clone;
    }

    /// <summary>
    /// Destroys every descendant of t_parent, not only direct children; GetComponentsInChildren
    /// includes the parent itself, which the check skips. The timer arrays are replaced by empty
    /// ones so UpdateTimer stops reading the old timers.
    /// </summary>
    public static void Release() {
        //　生成時に要素以下にあるGameObjectは再帰的に削除
        foreach (RectTransform rt in t_parent.GetComponentsInChildren<RectTransform>()) {
            if (rt != t_parent) {
                UnityEngine.Object.Destroy(rt.gameObject);
            }
        }
        timer_rt = new RectTransform[3];
        timer_little_img = new Image[3];
    }

    /// <summary>
    /// Set by the last build; 0 before any build and when the left side has no area.
    /// </summary>
    public static float GetLimitLeftX() {
        return wall_x[0];
    }

    public static float GetLimitRightX() {
        return wall_x[1];
    }
}

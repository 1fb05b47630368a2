/*
 * Builds a panel in one of two layouts and keeps its counters and slot icons in step with player
 * data. Initialize picks the layout: mode 0 shows only the work-level texts. Any other mode stores
 * the player and its forge parameters, then creates and fills the count and next-level texts
 * through DispParam. dispTemmotte then creates six grid icons plus an optional next-slot icon, and
 * redispParam and redispTemmotte refresh text and visibility from newer data. Release destroys
 * what the earlier calls created.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrganizeType02 : MonoBehaviour {

    private const string PREFAB_PATH = "Prefab/TemotteIcon";
    private const string PREFAB_FONT_PATH = "Prefab/FontText";
    private const int NORMAL_OBJ_LEVEL_UP = 0;
    private const int NORMAL_OBJ_WORK_LV_FONT = 1;
    private const int NORMAL_OBJ_WORK_PRM_FONT = 2;

    private const int CONTAINER_OBJ_MAIN = 0;
    private const int CONTAINER_OBJ_TEMO_FONT = 1;
    private const int CONTAINER_OBJ_RC_TIME_FONT = 2;
    private const int CONTAINER_OBJ_TEMO_LEVEL_FONT = 3;
    private const int CONTAINER_OBJ_NEXT_LEVEL_FONT = 4;
    private const int CONTAINER_OBJ_HP_FONT = 5;

    /// <summary>
    /// Length of fObject and FMobject. Both arrays are indexed directly by CONTAINER_OBJ_ numbers,
    /// not packed.
    /// </summary>
    private const int TEXT_MAX = 5;

    public GameObject[] normalObj;
    public GameObject[] containerObj;

    private GameObject prefab_resource;
    private GameObject prefab_font_resource;
    private FontManager[] FMobject = new FontManager[TEXT_MAX];
    private GameObject[] fObject = new GameObject[TEXT_MAX];
    /// <summary>
    /// Holds the six icons from dispTemmotte, indexed by slot.
    /// </summary>
    private GameObject[] temoObject = new GameObject[60];
    /// <summary>
    /// Extra icon marking the next slot; it stays null unless capacity is below maxTemote when
    /// dispTemmotte runs.
    /// </summary>
    private GameObject temoObject2;
    private int temoCount;
    /// <summary>
    /// Slot count; Initialize sets it to 6, matching the six icons dispTemmotte builds.
    /// </summary>
    private int maxTemote;
    private int mode;

    /// <summary>
    /// Anchored position of the level-up object: levelupPos in mode 0, and levelupPos2, 12 units
    /// higher, otherwise.
    /// </summary>
    private Vector2 levelupPos = new Vector2(98, 0);
    private Vector2 levelupPos2 = new Vector2(98, 12);

    private DataBase.UsrPlayer usrPlayer;
    private DataBase.MstForgeParam mstForgeParam;
    private DataBase.MstCharacter mstChar;

    // Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Fonts from a previous call are destroyed first, so repeated calls do not stack texts.
    /// </summary>
    public void Initialize(int mode, DataBase.UsrPlayer usr_player, DataBase.MstCharacter mst_char)
    {

        mstChar = mst_char;
        maxTemote = 6;
        RemoveFontAll();

        if (mode == NORMAL_OBJ_LEVEL_UP)
        {
            normalObj[NORMAL_OBJ_WORK_LV_FONT].SetActive(true);
            normalObj[NORMAL_OBJ_WORK_PRM_FONT].SetActive(true);
            containerObj[CONTAINER_OBJ_MAIN].SetActive(false);
            normalObj[NORMAL_OBJ_LEVEL_UP].GetComponent<RectTransform>().anchoredPosition = levelupPos;
        }
        else
        {
            usrPlayer   = usr_player;
            // Forge parameters for the player's current work level. Capacity is always computed as
            // its work plus usrPlayer.work_offset.
            mstForgeParam = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(usrPlayer.character_id, usrPlayer.work_level);

            normalObj[NORMAL_OBJ_WORK_LV_FONT].SetActive(false);
            normalObj[NORMAL_OBJ_WORK_PRM_FONT].SetActive(false);
            containerObj[CONTAINER_OBJ_MAIN].SetActive(true);
            normalObj[NORMAL_OBJ_LEVEL_UP].GetComponent<RectTransform>().anchoredPosition = levelupPos2;

            DispParam(CONTAINER_OBJ_TEMO_FONT, 5, 18, font_color:0);
            // Shown as count/capacity: 3 held with work 4 and offset 1 gives "3/5". The capacity
            // sum is truncated to int.
            FMobject[CONTAINER_OBJ_TEMO_FONT].SetFigureString(string.Empty + usrPlayer.temo_count + "/" + (int)(mstForgeParam.work + usrPlayer.work_offset));

            DispParam(CONTAINER_OBJ_NEXT_LEVEL_FONT, 2, 18, 0, FontManager.DispState.LEFT);
            FMobject[CONTAINER_OBJ_NEXT_LEVEL_FONT].SetFontColor(1);
            dispNextTemoLevel();
        
        }
    }

    public void Release()
    {
        RemoveTemotteIconAll();
        RemoveFontAll();
        prefab_resource = null;
    }

    /// <summary>
    /// Unity's Destroy takes effect after the current frame, so destroying children while
    /// enumerating this.transform does not disturb the loop. Only children that carry
    /// TemotteIconContent are released and destroyed.
    /// </summary>
    public void RemoveTemotteIconAll()
    {
        foreach (Transform childTransform in this.transform)
        {
            TemotteIconContent content = childTransform.GetComponent<TemotteIconContent>();
            if (content != null)
            {
                content.Release();
                Destroy(content.gameObject);
            }
        }
    }

    /// <summary>
    /// Entries keep their references after Destroy. Unity's null comparison treats destroyed
    /// objects as null, so a later call skips them.
    /// </summary>
    public void RemoveFontAll()
    {
        foreach (var Fobj in fObject)
        {
            if (Fobj != null)
            {
                Destroy(Fobj);
            }
        }
    }
    /// <summary>
    /// Creates a font under containerObj[objNum] and stores it in fObject and FMobject at that same
    /// index, so objNum must be below TEXT_MAX. The font prefab is loaded once and then cached.
    /// </summary>
    private FontManager DispParam(int objNum, int length, int fontSize, int font_color =0, FontManager.DispState dispState = FontManager.DispState.CENTER)
    {
        if (prefab_font_resource == null)
        {
            prefab_font_resource = Resources.Load(PREFAB_FONT_PATH) as GameObject;
        }
        FontManager FMobjectValue;
        GameObject instanceObjValue;
        instanceObjValue = Instantiate(prefab_font_resource);
        RectTransform rect_obj;
        rect_obj = containerObj[objNum].GetComponent<RectTransform>();

        Vector2 fontMargin = rect_obj.sizeDelta;
        // The x margin comes from the container width. With width 120 and fontSize 18 it is -60 +
        // 4.5 = -55.5; dividing by 4f keeps the fraction.
        fontMargin.x = -fontMargin.x / 2 + fontSize / 4f;
        fontMargin.y = 0;

        instanceObjValue.transform.SetParent(containerObj[objNum].transform, false);
        FMobjectValue = instanceObjValue.GetComponent<FontManager>();
        FMobjectValue.Initialize(length, fontSize, fontMargin, dispState);
        FMobjectValue.SetFontColor(font_color);
        fObject[objNum] = instanceObjValue;
        FMobject[objNum] = FMobjectValue;

        return FMobjectValue;
    }

    /// <summary>
    /// Shows the smallest forge_id among entries whose work equals capacity + 1. For example,
    /// capacity 4 selects work-5 entries, and with ids 7 and 5 it shows 5. 99 marks "none found",
    /// so ids of 99 or more are never shown. A missing table or no match clears the text.
    /// </summary>
    private void dispNextTemoLevel()
    {
        var next_param_table = Parameter.Instance.GetForgeParamByCharId(usrPlayer.character_id);
        if (next_param_table != null)
        {
            int min_level = 99;
            foreach(DataBase.MstForgeParam forge in next_param_table){
                // Both sides are truncated to int before comparing.
                if ((int)forge.work == (int)(mstForgeParam.work + usrPlayer.work_offset + 1f) && forge.forge_id < min_level)
                {
                    min_level = forge.forge_id;
                }
            }
            if (min_level != 99)
            {
                FMobject[CONTAINER_OBJ_NEXT_LEVEL_FONT].SetFigureString(string.Empty + min_level);
            }
            else
            {
                FMobject[CONTAINER_OBJ_NEXT_LEVEL_FONT].SetFigureString(string.Empty);
            }
        }
        else
        {
            FMobject[CONTAINER_OBJ_NEXT_LEVEL_FONT].SetFigureString(string.Empty);
        }
    }

    /// <summary>
    /// Needs Initialize in a non-zero mode first, because it writes to the fonts created there.
    /// </summary>
    public void redispParam(DataBase.UsrPlayer usr_player, DataBase.MstForgeParam mst_forge_param)
    {
        usrPlayer = usr_player;
        mstForgeParam = mst_forge_param;

        dispNextTemoLevel();
        FMobject[CONTAINER_OBJ_TEMO_FONT].SetFigureString(string.Empty + usrPlayer.temo_count + "/" + (int)(mstForgeParam.work + usrPlayer.work_offset));
    }

    /// <summary>
    /// Depends on usrPlayer, mstForgeParam and mstChar from Initialize in a non-zero mode. All six
    /// icons are created on every call, and those at or past temo_count are hidden so
    /// redispTemmotte can toggle them without creating new ones.
    /// </summary>
    public void dispTemmotte()
    {
        GameObject instanceObj;
        RectTransform instanceObj_rectTransform;
        int temo_create;
        Vector2 val;
        Sprite sp_img;
        temo_create = 0;
        if (prefab_resource == null)
        {
            prefab_resource = Resources.Load(PREFAB_PATH) as GameObject;
        }

        for (int i = 0; i < 6; i++)
        {
            instanceObj = Instantiate(prefab_resource);
            instanceObj.transform.SetParent(this.gameObject.transform, false);
            instanceObj.name = "temotto";
            // The icon sprite follows the character's attribute; unknown types fall back to index
            // 0.
            var val2 = System.Array.IndexOf(Define.attrNameTbl, mstChar.type);
            if (val2 < 0)
            {
                val2 = 0;
            }

            sp_img = CommonObject.Instance.temoMarkSprite[val2];
            instanceObj.GetComponent<Image>().sprite = sp_img;
            instanceObj_rectTransform = instanceObj.GetComponent<RectTransform>();
            // Grid of three columns 48 apart and rows 30 apart, so slot 4 sits at (80, -127).
            val.x = 32 + 48 * (temo_create % 3);
            val.y = -97 - 30 * (temo_create / 3);
            instanceObj_rectTransform.anchoredPosition = new Vector2(val.x, val.y);
            temoObject[i] = instanceObj;
            if (i >= usrPlayer.temo_count)
            {
                instanceObj.SetActive(false);
            }
            temo_create++;
        }
        temoCount = usrPlayer.temo_count;

        temoObject2 = null;
        // The next-slot icon appears only while capacity is below maxTemote. It goes in the first
        // empty slot (index temoCount), so 2 held puts it at (128, -97).
        if (maxTemote > (int)(mstForgeParam.work + usrPlayer.work_offset))
        {
            prefab_resource = Resources.Load(PREFAB_PATH) as GameObject;
            instanceObj = Instantiate(prefab_resource);
            instanceObj.transform.SetParent(this.gameObject.transform, false);
            instanceObj.name = "temotto";
            sp_img = Resources.Load<Sprite>("images/Home/ic_nexttemot");
            instanceObj.GetComponent<Image>().sprite = sp_img;
            instanceObj_rectTransform = instanceObj.GetComponent<RectTransform>();
            val.x = 32 + 48 * (temoCount % 3);
            val.y = -97 - 30 * (temoCount / 3);
            instanceObj_rectTransform.anchoredPosition = new Vector2(val.x, val.y);
            temoObject2 = instanceObj;
        }
    }
    /// <summary>
    /// Needs dispTemmotte to have filled temoObject. Shows the first temo_count icons, then moves
    /// the next-slot icon to the new first empty slot, or hides it once capacity reaches maxTemote.
    /// </summary>
    public void redispTemmotte()
    {
        RectTransform instanceObj_rectTransform;
        Vector2 val;

        for (int i = 0; i < 6; i++)
        {
            if (i < usrPlayer.temo_count)
            {
                temoObject[i].SetActive(true);
            }
            else
            {
                temoObject[i].SetActive(false);
            }
        }
        temoCount = usrPlayer.temo_count;
        if (temoObject2 != null)
        {
            if (maxTemote > (int)(mstForgeParam.work + usrPlayer.work_offset))
            {
                instanceObj_rectTransform = temoObject2.GetComponent<RectTransform>();
                val.x = 32 + 48 * (temoCount % 3);
                val.y = -97 - 30 * (temoCount / 3);
                instanceObj_rectTransform.anchoredPosition = new Vector2(val.x, val.y);
                
            }
            else
            {
                temoObject2.SetActive(false);
                
            }
        }
    }
}

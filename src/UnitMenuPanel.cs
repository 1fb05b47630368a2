/*
 * Shows a material count through a FontManager made from a prefab, eases the shown number toward
 * each new target over repeated calls, and shows or hides two scroll buttons. Initialize must run
 * before SetMaterialText, because Initialize creates FM. The counter values are static, so every
 * instance shares them.
 */
using UnityEngine;

using UnityEngine.UI;

public class UnitMenuPanel : MonoBehaviour
{
    //フォントのプレハブ作成
    private const string PREFAB_PATH = "Prefab/FontText";

    public Text mat_text;

    public GameObject material_text_obj;

    private GameObject materialObject;
    private GameObject prefab_resource;

    FontManager FM;
    static double bef_mat_num;
    static double current_mat_num;
    static double add_mat_num = 0;

    public GameObject[] scroll_obj = new GameObject[2];

    // Use this for initialization
    void Start ()
    {
        bef_mat_num = -1;
        current_mat_num = -1;
        add_mat_num = 0;
    }

    public void Initialize()
    {
        if(prefab_resource == null)
        {
            prefab_resource = Resources.Load(PREFAB_PATH) as GameObject;
        }
        
        materialObject = Instantiate(prefab_resource);
        materialObject.transform.SetParent(material_text_obj.transform, false);
        FM = materialObject.GetComponent<FontManager>();
        FM.Initialize(16, 32);
        FM.SetFontColor(2);

        if (scroll_obj[0] != null)
        {
            scroll_obj[0].SetActive(false);
            scroll_obj[1].SetActive(false);
        }
    }

    // Update is called once per frame
    void Update ()
    {
    }

    public void SetMaterialText(double num, bool is_force = false)
    {
        // A forced call jumps straight to num and syncs both values, so the next easing starts
        // from this number.
        if (is_force)
        {
            FM.SetFigureDouble(num);
            bef_mat_num = num;
            current_mat_num = num;
            return;
        }

        if(num != bef_mat_num)
        {
            bef_mat_num = num;
            // A new target sets the step to a tenth of the remaining gap. Going from 100 to 200
            // gives a step of 10, so the target is reached in about ten calls.
            add_mat_num = (bef_mat_num - current_mat_num) / 10;
        }
        if(current_mat_num != bef_mat_num)
        {
            current_mat_num += add_mat_num;
            // The value is clamped to the target in the direction of travel, so the last step
            // cannot overshoot.
            if(add_mat_num < 0)
            {
                if (current_mat_num <= bef_mat_num)
                {
                    current_mat_num = bef_mat_num;
                }
            }
            else
            {
                if (current_mat_num >= bef_mat_num)
                {
                    current_mat_num = bef_mat_num;
                }
            }

            FM.SetFigureDouble(current_mat_num);
        }
    }

    public void dispScrollButton(bool dispFlag)
    {
        if (dispFlag)
        {
            scroll_obj[0].SetActive(true);
            scroll_obj[1].SetActive(true);
        }
        else
        {
            scroll_obj[0].SetActive(false);
            scroll_obj[1].SetActive(false);
        }
    }
}

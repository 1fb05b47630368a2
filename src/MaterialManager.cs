/*
 * Keeps static state for the material pickups shown under one parent Transform, and Initialize
 * must be called before anything else. Initialize stores the parent and the collect target,
 * destroys any existing children, and loads the prefab and eight sprites indexed by id minus 1.
 * MakeMaterialObject creates each pickup under that parent and limits the parent to about 1000
 * children. ExeStop and ExeStart pause and resume the current children behind a shared flag.
 * BackupSave counts the children per id into suspend data, and BackupLoad adds those counts back
 * through SceneMain.
 */
using UnityEngine;
using UnityEngine.UI;



public class MaterialManager
{
    private static GameObject prefab_resource;
    private static Transform  t_parent = null;
    private static RectTransform collect_rt = null;
    private static Sprite[] sprite_resource = new Sprite[8];
    private static Sprite[] sprite_resource_base;
    private static bool is_exe_stop;

    public static void ExeStop()
    {
        // The flag makes repeated calls do nothing. Only objects that exist at call time are
        // paused, so pickups created while stopped keep moving.
        if (is_exe_stop)
        {
            return;
        }
        foreach (MaterialObject mo in t_parent.GetComponentsInChildren<MaterialObject>())
        {
            if (mo != null)
            {
                mo.ExeStop();
            }
        }
        is_exe_stop = true;
    }

    public static void ExeStart()
    {
        if (!is_exe_stop)
        {
            return;
        }
        foreach (MaterialObject mo in t_parent.GetComponentsInChildren<MaterialObject>())
        {
            if (mo != null)
            {
                mo.ExeStart();
            }
        }
        is_exe_stop = false;
    }

    public static void Initialize(Transform i_t_parent, RectTransform i_collect_rt)
    {
        t_parent   = i_t_parent;
        collect_rt = i_collect_rt;

        // Release runs after t_parent is assigned, because RemoveAll iterates that parent and
        // would throw on null.
        Release();

        prefab_resource = (GameObject)Resources.Load("Prefab/Material");
        sprite_resource_base = Resources.LoadAll<Sprite>("images/Sizai/sizai_s_all");
        // Index i holds the sprite for id i + 1. Ids 1 to 5 are found by name in the sliced sheet
        // (index 0 uses sizai_001_s), and ids 6 to 8 load as separate files. A name not found
        // leaves a null entry.
        for (int i = 0; i < 8; i++)
        {
            if (i < 5)
            {
                sprite_resource[i] = System.Array.Find(sprite_resource_base, s => s.name.Equals(string.Format("sizai_{0:000}_s", i + 1)));
            }
            else
            {
                sprite_resource[i] = Resources.Load<Sprite>(string.Format("images/Sizai/sizai_{0:000}_s", i + 1));
            }
        }
    }

    public static void Release()
    {
        RemoveAll();
    }

    public static void RemoveAll()
    {
        foreach (Transform child in t_parent)
        {
            // Destroy is deferred, so childCount does not drop until the end of the frame.
            GameObject.Destroy(child.gameObject);
        }
    }

    public static GameObject MakeMaterialObject( int material_id, int servent_id, bool is_hit = true )
    {
        GameObject ret_object = null;
        RectTransform rt      = null;

        // At 1000 children, the first MaterialObject found is detached and destroyed; the loop
        // breaks after one. Detaching lowers childCount at once, which Destroy alone would not do.
        if (t_parent.childCount >= 1000)
        {
            foreach (MaterialObject mo in t_parent.GetComponentsInChildren<MaterialObject>())
            {
                var obj = mo.gameObject;
                obj.transform.SetParent(null);
                GameObject.Destroy(obj);
                break;
            }
        }

        ret_object = GameObject.Instantiate(prefab_resource) as GameObject;
        ret_object.transform.SetParent(t_parent, false);

        ret_object.GetComponent<MaterialObject>().Init(collect_rt, material_id, servent_id, is_hit);
        // The sprite is chosen after Init, because Init may change the id to 6 or 7. The 1-based
        // id maps to index id - 1.
        ret_object.GetComponent<Image>().sprite = sprite_resource[ret_object.GetComponent<MaterialObject>().GetId() - 1];

        rt = ret_object.GetComponent<RectTransform>();
        // Ids 6 and 8 are resized to 48 and id 7 to 96; every other id keeps the prefab's size.
        if (ret_object.GetComponent<MaterialObject>().GetId() == 6)
        {
           rt.sizeDelta = new Vector2( 48, 48 );
        }
        else if (ret_object.GetComponent<MaterialObject>().GetId() == 7)
        {
           rt.sizeDelta = new Vector2( 96, 96 );
        }
        else if (ret_object.GetComponent<MaterialObject>().GetId() == 8)
        {
           rt.sizeDelta = new Vector2( 48, 48 );
        }

        return ret_object;
    }

    public static Transform GetParentTransform()
    {
        return t_parent;
    }

    public static int GetMaterialCount()
    {
        if (t_parent != null)
        {
            return t_parent.childCount;
        }
        return 0;
    }
    
    // 中断データセーブ
    public static int BackupSave(ref SuspendParam suspendParam)
    {
        // This adds to the existing materialCount entries rather than resetting them. It returns
        // how many children carried a MaterialObject.
        int result = 0;
        
        foreach (var item in t_parent)
        {
            var tr = (Transform)item;

            if (tr != null)
            {
                var materialObj = tr.GetComponent<MaterialObject>();

                if (materialObj != null)
                {
                    suspendParam.materialCount[materialObj.BackupId()-1]++;
                    result++;
                }
            }
        }

        return result;
    }

    // 中断データロード
    public static void BackupLoad(SuspendParam suspendParam)
    {
        // Index i is converted to the 1-based id before it is passed to AddMaterialValue, as
        // Collect passes the 1-based id.
        for (int i = 0; i < 8; i++)
        {
            SceneMain.AddMaterialValue(i + 1, suspendParam.materialCount[i]);
        }
    }
}

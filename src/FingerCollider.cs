/*
 * Moves a hidden circle trigger to follow the mouse while the left button is held, and records for
 * each GameObject it touches whether the contact has just begun, continues or ended. Init must
 * supply the RectTransform used for coordinate conversion and its camera; until then, Update and
 * the trigger callbacks return at once. Start hides the sprite and disables the collider. A press
 * re-enables and positions both, and a release disables them and drops every recorded contact.
 * Other code polls the result by object name through GetTriggerState.
 */
using UnityEngine;
using System.Collections.Generic;

using SE.Utility;

/// <summary>
/// 指をシミュレートしたタッチ判定のスクリプト
/// </summary>
public class FingerCollider : MonoBehaviour
{
    // 当たり判定の状態
    public enum State
    {
        NONE,
        ENTER,      // 当たった
        EXIT,       // 離れた
        STAY,       // 触れ続けている
    };

    private Camera cam;                 // RectTransformのカメラ
    private RectTransform tran;         // アタッチしたオブジェクトのRectTransform
    private SpriteRenderer sr;          // アタッチするオブジェクトのSpriteRenderer
    private CircleCollider2D cc2d;      // アタッチしたオブジェクトのCircleCollider2D
    private Vector3 touch_pos;          // スクリーン上のタッチ座標を保持

    /// <summary>
    /// 当たり判定とIDを保持するクラス
    /// </summary>
    private class TriggerObject
    {
        public State state;             // 当たり判定の状態
        public GameObject obj;          // 当たった側(後述のコライダー持ち)
    }

    /// <summary>
    /// Holds at most one entry per touched GameObject, because OnTriggerEnter2D looks an object up
    /// before adding it.
    /// </summary>
    private List<TriggerObject> tri_list = new List<TriggerObject>();   // 当たり判定の状態を保持するリスト

    /// <summary>
    /// 開始処理
    /// </summary>
    void Start()
    {
        // SpriteRendererとCircleCollider2Dコンポーネントの取得
        sr = GetComponent<SpriteRenderer>();
        cc2d = GetComponent<CircleCollider2D>();

        // 一応ないと防ぐ
        if (sr != null)
        {
            // The finger stays invisible and non-colliding until the first press.
            sr.enabled = false;
        }

        // 一応ないと防ぐ
        if (cc2d != null)
        {
            cc2d.enabled = false;
        }

        // タッチ座標
        touch_pos = Vector3.zero;
    }

    /// <summary>
    /// 処理更新
    /// </summary>
    void Update()
    {
        // 未初期化
        if (tran == null)
        {
            return;
        }

        if (cc2d == null)
        {
            return;
        }

        // マウスが押されたら
        if (Input.GetMouseButtonDown(0))
        {
            // タッチ座標を保持して再有効化
            touch_pos = Input.mousePosition;
            // Enabled positions the finger before turning the collider on, so the first contacts
            // happen at the press point.
            Enabled();
        }
        // マウスが離されたら
        else if (Input.GetMouseButtonUp(0))
        {
            // タッチ座標を初期化して再無効化
            touch_pos = Vector3.zero;
            Disabled();
        }

        // 指の位置更新
        UpdateFingerPosition();

        // 当たり判定の状態更新
        for (int i = 0; i < tri_list.Count; i++)
        {
            if (tri_list[i] == null || tri_list[i].state == FingerCollider.State.EXIT)
            {
                tri_list.Remove(tri_list[i]);
                --i;
            }
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="t">RectTransform</param>
    /// <param name="c">RectTransformのカメラ</param>
    /// <param name="is_delete_sprite">SpriteRendererは必要ないかどうか</param>
    public void Init(RectTransform t, Camera c, bool is_delete_sprite = false)
    {
        tran = t;
        // For a Screen Space Overlay canvas, RectTransformUtility expects a null camera.
        cam = c;

        // アニメーションの際は指のスプライトが邪魔なので削除
        if (is_delete_sprite)
        {
            SpriteRenderer sprR = GetComponent<SpriteRenderer>();
            if (sprR != null)
            {
                // sr still refers to the destroyed renderer, but Unity's == then treats it as
                // null, so Enabled and Disabled skip it.
                Destroy(sprR);
            }
        }
    }

    /// <summary>
    /// ゲームオブジェクト情報から指クラスのindexを見つける
    /// </summary>
    /// <param name="obj">ゲームオブジェクト</param>
    /// <returns></returns>
    private TriggerObject FindTriggerObject(GameObject obj)
    {
        if (obj == null)
        {
            return null;
        }

        foreach (TriggerObject t_obj in tri_list)
        {
            if (t_obj != null && t_obj.obj == obj)
            {
                return t_obj;
            }
        }

        return null;
    }

    /// <summary>
    /// スクリーン座標からローカル座標に変換し適用
    /// </summary>
    private void UpdateFingerPosition()
    {
        if ( cc2d == null || !cc2d.enabled )
        {
            return;
        }

        Vector2 pos;

        // The mouse position is mapped into tran's local space and written to this object's
        // localPosition, so the finger must share that space, for example as a child of tran.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(tran, Input.mousePosition, cam, out pos);
        transform.localPosition = pos;
    }

    /// <summary>
    /// 当たった
    /// </summary>
    /// <param name="col"></param>
    public void OnTriggerEnter2D(Collider2D col)
    {
        // 未初期化
        if (tran == null)
        {
            return;
        }
        
        TriggerObject t_obj = FindTriggerObject(col.gameObject);
        
        // A new contact and a re-entry of a known object both end in the ENTER state.
        if (t_obj == null)
        {
            t_obj = new TriggerObject();
            t_obj.obj = col.gameObject;
            t_obj.state = FingerCollider.State.ENTER;
            tri_list.Add(t_obj);
        }
        else
        {
            t_obj.state = FingerCollider.State.ENTER;
        }
    }

    /// <summary>
    /// 離れた
    /// </summary>
    /// <param name="col"></param>
    public void OnTriggerExit2D(Collider2D col)
    {
        // 未初期化
        if (tran == null)
        {
            return;
        }
        
        TriggerObject t_obj = FindTriggerObject(col.gameObject);

        if (t_obj != null)
        {
            t_obj.state = FingerCollider.State.EXIT;
        }
    }

    /// <summary>
    /// 触れ続けている状態
    /// </summary>
    /// <param name="col"></param>
    public void OnTriggerStay2D(Collider2D col)
    {
        // 未初期化
        if (tran == null)
        {
            return;
        }
        
        TriggerObject t_obj = FindTriggerObject(col.gameObject);

        // Stay only updates objects already recorded and never adds an entry.
        if (t_obj != null)
        {
            t_obj.state = FingerCollider.State.STAY;
        }
    }

    /// <summary>
    /// 指を有効化
    /// </summary>
    public void Enabled()
    {
        UpdateFingerPosition();

        if (sr != null)
        {
            sr.enabled = true;
        }

        if (cc2d != null)
        {
            cc2d.enabled = true;
        }
    }

    /// <summary>
    /// 指を無効化
    /// </summary>
    public void Disabled()
    {
        if (sr != null)
        {
            sr.enabled = false;
        }

        if (cc2d != null)
        {
            cc2d.enabled = false;
        }

        // Clearing here drops every contact without waiting for exit callbacks.
        tri_list.Clear();
    }

    /// <summary>
    /// 指定した当たり判定の状態取得
    /// </summary>
    /// <param name="tri_obj_name">指定する当たり判定の名前</param>
    /// <returns></returns>
    public State GetTriggerState(string tri_obj_name)
    {
        foreach (TriggerObject t_obj in tri_list)
        {
            // Matches by name, so when two touched objects share a name, the first entry's state
            // is returned; NONE is returned when no entry has that name.
            if (t_obj.obj.name == tri_obj_name)
            {
                return t_obj.state;
            }
        }

        return FingerCollider.State.NONE;
    }

    /// <summary>
    /// タッチ座標取得
    /// </summary>
    /// <returns></returns>
    public Vector3 GetTouchPosition()
    {
        // Screen coordinates of the last press; they are zero after release and are not updated
        // while dragging.
        return touch_pos;
    }
}

/*
 * A small carried character image is attached under a parent RectTransform and animated by a
 * per-frame state machine. Init builds the RectTransform and Image, loads the first sprite and
 * sets READY; the next Update moves it to INITED, which the owner waits for before placing it. The
 * owner then starts each phase by calling Appear, StartUp or StartDown, or by writing state
 * directly. Update runs the matching step method until it returns true and then records the
 * matching _END state. All phases share the work_ fields, so only one scale or movement phase can
 * run at a time.
 */
using UnityEngine;
using UnityEngine.UI;

public class AddTemotte : MonoBehaviour
{
    public enum State{
        NONE,
        READY,
        INITED,
        APPEAR,
        APPEAR_END,
        UP,
        UP_END,
        WAIT,
        DOWN,
        DOWN_END,
        CHANGE,
        DESTROY,
    }
    /// <summary>
    /// Owner code reads this to sequence its own steps and sets WAIT itself after UP_END. DOWN_END
    /// lasts one frame before becoming CHANGE, which the owner treats as the signal to hand the
    /// item over.
    /// </summary>
    public State state = State.NONE;
    public RectTransform parent_rt;
    public RectTransform rt;
    public Image img;

    public enum ImageType{
        NONE,
        A,
        B,
    }
    /// <summary>
    /// Starts at NONE, so the ChangeImage(ImageType.A) call in Init is not skipped by the same-type
    /// check.
    /// </summary>
    public ImageType img_type;    
    
    private Vector2 work_pos;   //目的座標
    /// <summary>
    /// When dir.x is positive, the scale steps push x toward negative values, which mirrors the
    /// image horizontally.
    /// </summary>
    private Vector2 dir;        //方向
    private Vector2 work_scale;
    /// <summary>
    /// Per-frame position step for UP and DOWN. It is computed once, when the phase starts, as the
    /// remaining distance divided by work_frame.
    /// </summary>
    private Vector2 work_dec;   //減算量

    private int work_cnt;
    private float work_frame;
    private float work_angle;
        
    /// <summary>
    /// READY advances to INITED on the first Update after Init. States with no step method hold
    /// until the owner changes them, except DOWN_END, which passes straight on to CHANGE.
    /// </summary>
    void Update () {
        switch(state){
            case State.NONE:
                break;
            case State.READY:
                state = State.INITED;
                break;
            case State.INITED:
                break;
            case State.APPEAR:
                if(ExeSmallToBig()){
                    state = State.APPEAR_END;
                }
                break;
            case State.APPEAR_END:
                break;
            case State.UP:
                if(UpdateUpDown()){
                    state = State.UP_END;
                }
                break;
            case State.UP_END:
                break;
            case State.WAIT:
                break;
            case State.DOWN:
                if(UpdateUpDown()){
                    state = State.DOWN_END;
                }
                break;
            case State.DOWN_END:
                state = State.CHANGE;
                break;
            case State.CHANGE:
                break;
            case State.DESTROY:
                break;
        }
    }

    public void Init(RectTransform i_parent_rt)
    {
        // Must run before any other method, because positioning, scaling and ChangeImage all use
        // the rt, img and parent_rt set here.
        rt = this.gameObject.AddComponent<RectTransform>();
        img = this.gameObject.AddComponent<Image>();
        parent_rt = i_parent_rt;
        this.gameObject.name = "add_temo";
        // worldPositionStays is false, so the object takes the parent's local space. The
        // bottom-centre anchors then make anchoredPosition measured from the parent's bottom
        // centre.
        rt.SetParent(parent_rt, false);
        rt.anchorMin = new Vector2(0.5f, 0.0f);
        rt.anchorMax = new Vector2(0.5f, 0.0f);
        Vector2 size = new Vector2(80.0f, 80.0f);
        rt.sizeDelta = size;
        // Starts invisible at zero scale, and Appear grows it from here.
        rt.localScale = Vector2.zero;
        ChangeImage(ImageType.A);
        state = State.READY;
    }

    //親(ロビー)のpositionから見た子(テモ)の位置を設定する
    public void SetGlobalPos(Vector2 t_pos)
    {
        // Turns a position in the parent's coordinate space into an offset from the parent. It
        // then raises the result by half the 80-unit height so that, with the default centre
        // pivot, the image's bottom sits on t_pos.y. Example: t_pos (100, 50) with the parent at
        // (20, 10) gives (80, 80).
        Vector2 pos = parent_rt.anchoredPosition;
        pos.x = t_pos.x - parent_rt.anchoredPosition.x;
        pos.y = t_pos.y - parent_rt.anchoredPosition.y + (rt.sizeDelta.y / 2);
        rt.anchoredPosition = pos;
    }

    public void SetPos(Vector2 pos)
    {
        rt.anchoredPosition = pos;
    }
    public Vector2 GetPos()
    {
        return rt.anchoredPosition;
    }

    public void ChangeImage(ImageType i_img_type)
    {
        // Repeated requests for the current type are ignored, so the sprite is not reloaded.
        // ImageType.NONE, or any unlisted value, leaves the sprite null.
        if(img == null)return;
        if(this.img_type == i_img_type)return;

        Sprite work_spr = null;
        this.img_type = i_img_type;
        switch(this.img_type){
            case ImageType.A:
                work_spr = Resources.Load<Sprite>("images/Temotte/t0020/temo_carry_01");
                break;
            case ImageType.B:
                work_spr = Resources.Load<Sprite>("images/Temotte/t0020/temo_carry_02");
                break;
        }
        img.sprite = work_spr;
    }

    public void Appear()
    {
        // Captures the current scale, which is zero after Init, as the starting point for
        // ExeSmallToBig.
        InitExeScale();
        state = State.APPEAR;
    }

    public void InitExeScale()
    {
        work_scale = rt.localScale;
    }
    protected bool ExeSmallToBig()
    {
        // Each call moves the scale 0.05 toward full size, so growing from zero takes about 20
        // frames. Clamping to exactly ±1 lets the exact float comparison succeed once the running
        // sum passes the limit. The dir.x > 0 branch drives x toward -1 and gives a mirrored
        // image.
        if(dir.x > 0){
            work_scale.x -= 0.05f;
            work_scale.y += 0.05f;
            if(work_scale.x <= -1.0f) work_scale.x = -1.0f;
            if(work_scale.y >= 1.0f) work_scale.y = 1.0f;

            if(work_scale.x == -1.0f && work_scale.y == 1.0f){
                work_scale = new Vector3(-1.0f, 1.0f);
                rt.localScale = work_scale;
                return true;
            }
        }else{

            //大きくなって戻る
            work_scale.x += 0.05f;
            work_scale.y += 0.05f;
            if(work_scale.x >= 1.0f) work_scale.x = 1.0f;
            if(work_scale.y >= 1.0f) work_scale.y = 1.0f;

            if(work_scale.x == 1.0f && work_scale.y == 1.0f){
                work_scale = new Vector3(1.0f, 1.0f);
                rt.localScale = work_scale;
                return true;
            }
        }
        rt.localScale = work_scale;
        return false;
    }

    /// <summary>
    /// Works like ExeSmallToBig in reverse: it steps 0.05 per call toward zero and returns true
    /// only when both axes have been clamped to exactly 0.
    /// </summary>
    protected bool ExeBigToSmall()
    {
        if(dir.x > 0){
            work_scale.x += 0.05f;
            work_scale.y -= 0.05f;
            if(work_scale.x > 0) work_scale.x = 0;
            if(work_scale.y < 0) work_scale.y = 0;

            if(work_scale.x == 0 && work_scale.y == 0){
                work_scale = Vector2.zero;
                rt.localScale = work_scale;
                return true;
            }
        }else{
            //小さくなって終了
            work_scale.x -= 0.05f;
            work_scale.y -= 0.05f;
            if(work_scale.x < 0) work_scale.x = 0;
            if(work_scale.y < 0) work_scale.y = 0;

            if(work_scale.x == 0 && work_scale.y == 0){
                work_scale = Vector2.zero;
                rt.localScale = work_scale;
                return true;
            }
        }
        rt.localScale = work_scale;
        return false;
    }

    public void StartUp(Vector2 end_pos , float param)
    {
        // A param of 0 returns without touching any field or state, so the item stays where it
        // was.
        if(param == 0)
            return;
        work_pos = end_pos;
        // The trip gets shorter as param grows. For example, param 5 gives 30 × 5 = 150 frames and
        // a 2.4-degree turn per frame, which is one full turn over the trip.
        work_frame = 30.0f * (10.0f - param);
        work_angle = 360.0f/work_frame;
        // The step comes from the position at the moment of the call, so moving the item before
        // the UP phase ends would shift where it stops stepping.
        work_dec = new Vector2((end_pos.x - rt.anchoredPosition.x)/work_frame, (end_pos.y - rt.anchoredPosition.y)/work_frame);
        work_cnt = 0;
        state = State.UP;
    }
    public void StartDown(Vector2 end_pos)
    {
        // Fixed 30-frame trip with a 12-degree turn per frame.
        work_pos = end_pos;
        work_frame = 30.0f;
        work_angle = 360.0f/work_frame;
        work_dec = new Vector2((end_pos.x - rt.anchoredPosition.x)/work_frame, (end_pos.y - rt.anchoredPosition.y)/work_frame);
        work_cnt = 0;
        state = State.DOWN;
    }
    public bool UpdateUpDown()
    {
        Vector2 work_anchored;
        work_anchored = rt.anchoredPosition;
        // Because the test is <=, work_frame + 1 steps are applied (31 for the 30-frame drop), so
        // the item goes slightly past the end point. The snap below then corrects both position
        // and rotation in the same call that returns true.
        if(work_cnt <= work_frame){
            work_anchored.x += work_dec.x;
            work_anchored.y += work_dec.y;
            rt.anchoredPosition = work_anchored;
            rt.Rotate(new Vector3(0,0,work_angle));
            work_cnt++;
        }
        
        if(work_cnt > work_frame){
            rt.anchoredPosition = work_pos;
            rt.rotation = Quaternion.Euler(0, 0, 0);
            return true;
        }
        return false;
    }
}

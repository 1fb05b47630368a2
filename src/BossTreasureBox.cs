/*
 * Animates a bonus treasure box along a hop from a start to an end position over a random number
 * of frames. MakeBossTreasureBox instantiates the prefab under the given parent, and Initialize
 * picks the box's sprite from the bonus data and sets up the motion. Update then moves the box
 * each frame until its frame budget runs out. Callers read its position and bonus data and remove
 * it with destroyMine.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.Utility;

public class BossTreasureBox : MonoBehaviour 
{
	MovePosition unitMoveObject = new MovePosition();

    private enum State
    {
        MOVE = 0,
        END
    }

    State state;
    Vector2 moveVec = new Vector2();
    Vector2 move2Vec = new Vector2();
    Vector2 move2Acc = new Vector2();
    Vector2 startPos = new Vector2();
    Vector2 endPos = new Vector2();
    Vector2 nowPos = new Vector2();
    int time;

    public Sprite[] treasureBox;
	RectTransform chest_collect_ankers;
		SE.Utility.GetItemData getItem;
    DataBase.MstBossBonus mstBossBonus;

    GameObject sceneDefence;

    int waitTime;

    static public BossTreasureBox MakeBossTreasureBox(RectTransform rt, Vector2 start_pos, Vector2 end_pos, DataBase.MstBossBonus mst_boss_bonus)
    {
        Object resource = Resources.Load("Prefab/BossTreasureBox");
        GameObject obj = Instantiate(resource) as GameObject;
        BossTreasureBox scr = obj.GetComponent<BossTreasureBox>();

        obj.transform.SetParent(rt, false);

        scr.Initialize(start_pos, end_pos, mst_boss_bonus);

        return scr;
    }

    void Initialize(Vector2 start_pos, Vector2 end_pos, DataBase.MstBossBonus mst_boss_bonus)
    {
        mstBossBonus = mst_boss_bonus;
        GetComponent<Image>().sprite = treasureBox[mstBossBonus.treasure_box];

        startPos = new Vector2(start_pos.x, start_pos.y);
        endPos = new Vector2(end_pos.x, end_pos.y);
        nowPos = new Vector2(start_pos.x, start_pos.y);
        // Random.Range with ints excludes the maximum, so time is one of the odd values 15 to 23;
        // moveVec is the straight-line step that covers the distance over that many frames.
        time = Random.Range(7, 12) * 2 + 1;
        moveVec.x = ((endPos.x - startPos.x) / time);
        moveVec.y = ((endPos.y - startPos.y) / time);

        move2Acc.y = 3;
        // Upward speed starts at 3 times half the frame count (time 15 gives 7*3 = 21) and Update
        // lowers it by 3 every frame. The box therefore rises, peaks near halfway and falls, on
        // top of the straight-line motion.
        move2Vec.y = move2Acc.y * (time / 2);

        GetComponent<RectTransform>().anchoredPosition = new Vector2(startPos.x, startPos.y);
        state = State.MOVE;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        switch (state)
        {
            case State.MOVE:
                nowPos.x += moveVec.x;

                nowPos.y += (moveVec.y + move2Vec.y);
                GetComponent<RectTransform>().anchoredPosition = new Vector2(nowPos.x, nowPos.y);
                move2Vec.y -= move2Acc.y;

                time--;
                // time counts down by one per frame; once it drops below 0 the box stops moving
                // and stays where it is.
                if (time < 0)
                {
                    state = State.END;
                }
                break;
        }
    }

    public DataBase.MstBossBonus getGetBonus()
    {
        return mstBossBonus;
    }

	public Vector2 GetPos()
	{
		return gameObject.GetComponent<RectTransform> ().anchoredPosition;
	}

    public void destroyMine()
    {
        Destroy(gameObject);
    }
}

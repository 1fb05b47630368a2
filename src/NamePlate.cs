/*
 * Fills a plate's name texts and its rarity and attribute icons from caller strings. textObject
 * and textGameObj are indexed by the same TEXT_ constants.
 */
using UnityEngine;
using UnityEngine.UI;

public class NamePlate : MonoBehaviour {
    const int TEXT_NICKNAME = 0;
    const int TEXT_NAME = 1;
    const int TEXT_NAME2 = 2;
    public Text[] textObject;
    public GameObject[] textGameObj;
    public GameObject[] subObject;
    // Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void SetName(string nickName,string Name)
    {
        // Only an exactly empty nickname selects the single-line layout in slot 2; null takes the
        // two-line path.
        if (nickName == string.Empty)
        {
            textGameObj[TEXT_NICKNAME].SetActive(false);
            textGameObj[TEXT_NAME].SetActive(false);
            textGameObj[TEXT_NAME2].SetActive(true);
            textObject[TEXT_NAME2].text = Name;
        }
        else
        {
            textGameObj[TEXT_NICKNAME].SetActive(true);
            textGameObj[TEXT_NAME].SetActive(true);
            textGameObj[TEXT_NAME2].SetActive(false);
            textObject[TEXT_NICKNAME].text = nickName;
            textObject[TEXT_NAME].text = Name;
        }
    }

    public void SetRare(string rare)
    {
        // A rarity name missing from Define.rareNameTbl falls back to sprite 0. The result goes to
        // subObject[0], and SetAttribute does the same for subObject[1].
        int val = System.Array.IndexOf(Define.rareNameTbl, rare);
        if (val < 0)
        {
            val = 0;
        }
        Sprite sp_img = CommonObject.Instance.RareMarkSprite[val];
        subObject[0].GetComponent<Image>().sprite = sp_img;
    }
    public void SetAttribute(string type)
    {
        int val = System.Array.IndexOf(Define.attrNameTbl, type);
        if (val < 0)
        {
            val = 0;
        }
        Sprite sp_img = CommonObject.Instance.AttrMarkSprite[val];
        subObject[1].GetComponent<Image>().sprite = sp_img;
    }
}

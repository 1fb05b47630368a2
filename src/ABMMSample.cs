/*
 * Demo driver that uses ABMManager slots directly by fixed index. Buttons start loads into chosen
 * slots. Update polls those slots, consumes any that are loaded, then cleans them so the same
 * button can load again. Slots 0–2 and 5–7 hold prefabs that are instantiated, slot 4 holds a
 * texture, and slots 8–9 hold sprite arrays. Start keeps this object, the Canvas and the
 * EventSystem across scene loads and initializes 256 slots.
 */
using UnityEngine;

public class ABMMSample : MonoBehaviour {
	private int texnum = 0;

	// ロード対象
	public Sprite[] sprites;
	public Sprite[] sprites_elf;		// ちょっと方式オブジェクトが行き来するのでロード指定。保険
	
	// Use this for initializatin
	void Start () {
		DontDestroyOnLoad(gameObject);
		GameObject obj;
		obj = GameObject.Find("Canvas");
		DontDestroyOnLoad(obj);
		obj = GameObject.Find("EventSystem");
		DontDestroyOnLoad(obj);
		ABMManager.Initialize( 256 );
		// Unityのベストプラクティスガイド推奨「Resources.LoadAll」を使う
		sprites_elf = Resources.LoadAll<Sprite>("elf");	// ちょっと方式が行き来のロード指定。保険
	}
	
	// Update is called once per frame
	void Update () {
		// Polling waits until the base buffer reports initialized.
		if(ABMManager.IsInitialized())
		{
			Update_core();
		}
	}
	
	private void Update_core()
	{
		int loop;
		int index;

		// ロードしたプレハブを表示する
		for(loop=0; loop<3; loop++)
		{
			index = loop;
			if(ABMM_OBJECT_STATUS.loaded == ABMManager.GetObjectsStatus(index))
			{
				GameObject.Instantiate(ABMManager.GetObjectsObj(index));
				// Cleaning the slot stops the prefab from being instantiated again on the next
				// frame.
				ABMManager.CleanObjects(index);
			}
		}
		for(loop=5; loop<8; loop++)
		{
			index = loop;
			if(ABMM_OBJECT_STATUS.loaded == ABMManager.GetObjectsStatus(index))
			{
				GameObject.Instantiate(ABMManager.GetObjectsObj(index));
				ABMManager.CleanObjects(index);
			}
		}
		
		// テクスチャを適用する
		index = 4;
		if(ABMM_OBJECT_STATUS.loaded == ABMManager.GetObjectsStatus(index))
		{
			GameObject obj;
			// The names are tried in order, and only the first object found gets the texture.
			obj = GameObject.Find("MyCapsule(Clone)");
			if(null == obj)
			{
				obj = GameObject.Find("Cylinder");
			}
			if(null == obj)
			{
				obj = GameObject.Find("unitycube(Clone)");
			}
			if(null == obj)
			{
				obj = GameObject.Find("Quad");
			}
			if(null == obj)
			{
				obj = GameObject.Find("Cube");
			}
			if(null == obj)
			{
				obj = GameObject.Find("Sphere");
			}
			if(null != obj)
			{
				obj.GetComponent<Renderer>().material.mainTexture = (Texture2D)ABMManager.GetObjectsObj(index);
			}

			// The slot is cleaned even when no target was found, which discards the texture.
			ABMManager.CleanObjects( index );
		}

		// ロードしたスプライトを表示する
		for(loop=8; loop<10; loop++)
		{
			index = loop;
			if(ABMM_OBJECT_STATUS.loaded == ABMManager.GetObjectsStatus(index))
			{
				Object[]	objs = ABMManager.GetObjectsArray(index);
				Debug.Log("objs="+objs + ", objs.Length="+ objs.Length);
				for(int l_loop=0; l_loop<objs.Length; l_loop++)
				{
					Debug.Log("objs[" + l_loop + "]=" + objs[l_loop]);
				}
				// Spawns 1 to 5 sprites, because the integer upper bound is exclusive.
				int l_rand = Random.Range(1, 6);
				for(int l_loop=0; l_loop<l_rand; l_loop++)
				{	// 沢山要素を生成
					// Picks indices 1 to Length-1 and never element 0; with Length 5,
					// Random.Range(0, 4) gives 0–3, hence indices 1–4.
					Object l_obj = objs[1 + Random.Range(0, objs.Length - 1)];
					GameObject l_gObj = new GameObject();
					Vector3	l_vec = Vector3.zero;
					l_vec.x = Random.Range(-1.0f, 1.0f);
					l_vec.y = 1;
					l_gObj.transform.position = l_vec;
					SpriteRenderer l_rend = l_gObj.AddComponent<SpriteRenderer>();
					l_rend.sprite = (Sprite)l_obj;
				}
				ABMManager.CleanObjects( index );
			}
		}
	}
	
	/// <summary>
	/// ロードボタンを押した時の処理を記載
	/// </summary>
	public void button0push()
	{
		ABMManager.LoadAsset("prefab-bundle", "cube", 0);
	}
	public void button1push()
	{
		ABMManager.LoadAsset("prefab-bundle", "cylinder", 1);
	}
	public void button2push()
	{
		ABMManager.LoadAsset("prefab-bundle", "sphere", 2);
	}
	public void button3push()
	{
		ABMManager.LoadAsset("texture-bundle", "tex" + this.texnum, 4);
		// Cycles tex0 to tex3: with texnum 3, (3 + 1) & 3 gives 0.
		this.texnum = (this.texnum + 1) & 3;
	}
	public void button4push()
	{
		ABMManager.Clean();
	}

	public void buttonp0p1p2push()
	{
		ABMManager.LoadAsset("prefab-bundle", "cube", 5);
		ABMManager.LoadAsset("prefab-bundle", "cylinder", 6);
		ABMManager.LoadAsset("prefab-bundle", "sphere", 7);
	}
	public void buttonloadsprite0push()
	{
		ABMManager.LoadAssetArray("sprite-bundle", "Character_greenpeaman", 8);
	}
	public void buttonloadsprite1push()
	{
		ABMManager.LoadAssetArray("sprite-bundle", "elf", 9);
	}

	public void buttonloadassetbundlepush()
	{
		ABMManager.LoadAssetBundle("texture-bundle");
	}
	
	public void buttondestroyallpush()
	{
		ABMManager.DestroyAll();
		// Re-creates the buffer so the slots can be used again.
		ABMManager.Initialize( 256 );
	}
	
	public void buttonresetpush()
	{
		ABMManager.Reset();
	}
	
}

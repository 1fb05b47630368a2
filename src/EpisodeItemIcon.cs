/*
 * A list entry for one episode: Initialize sets the label and the new flag and wires the button,
 * RewriteButton toggles the NEW mark, and a click plays a sound and passes episodeId and newFlag
 * to the callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class EpisodeItemIcon : MonoBehaviour {

	public int					idx;				//並び順
	/// <summary>
	/// Initialize does not set this field, so it must be assigned separately before a click can
	/// report it.
	/// </summary>
	public int					episodeId;
	public int					newFlag;
	
	public Text[]				textObj;
	public GameObject[]			otherObj;
	private const int NEW_OBJ = 3;

	public episodeItem			EI;


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void Initialize(int new_flag, string episodeName, episodeItem callback)
	{

		textObj[0].text		= episodeName;
		newFlag				= new_flag;

		Button component	= otherObj[2].GetComponent<Button>();
		// Each call adds another listener, so initializing twice fires the callback twice per
		// click.
		component.onClick.AddListener( OnButtonClick );

		EI					= callback;
	}

	//NEWアイコンの表示切り替え
	public void RewriteButton()
	{
		// Only the value 1 shows the mark.
		if(newFlag == 1){
			otherObj[NEW_OBJ].SetActive(true);
		}else{
			otherObj[NEW_OBJ].SetActive(false);
		}
	}
	private void OnButtonClick()
	{
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		if(EI != null){
			EI(episodeId, newFlag);
		}
	}

}

using UnityEngine;

public class SoundSeClip : MonoBehaviour
{
	public AudioClip[]		m_seClip;
	private	bool	m_registerFlag;
	
	// Use this for initialization
	void Start()
	{
		RegisterSeClip();
	}
	
	// Update is called once per frame
	void Update()
	{
		// Registration is retried every frame until the manager accepts the clips, so a manager
		// created after this object's Start still receives them.
		RegisterSeClip();
	}

	/// <summary>
	/// Se音をマネージャへ登録する
	/// </summary>
	/// <returns></returns>
	private	bool	RegisterSeClip()
	{
		if(false == m_registerFlag)
		{	// 未登録時
			SoundManager manager = SoundManager.Instance;
			if(null != manager)
			{	// 有効時
				m_registerFlag = manager.RegisterSeClip(m_seClip);
			}
		}
		return m_registerFlag;
	}
}

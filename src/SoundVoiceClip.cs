using UnityEngine;

public class SoundVoiceClip : MonoBehaviour
{
	public AudioClip[]		m_voiceClip;
	private	bool	m_registerFlag;
	
	// Use this for initialization
	void Start()
	{
		RegisterVoiceClip();
	}
	
	// Update is called once per frame
	void Update()
	{
		// Retried every frame until the voice clips are accepted, covering a manager that appears
		// after Start; once accepted no further calls are made.
		RegisterVoiceClip();
	}

	/// <summary>
	/// Voice音をマネージャへ登録する
	/// </summary>
	/// <returns></returns>
	private	bool	RegisterVoiceClip()
	{
		if(false == m_registerFlag)
		{	// 未登録時
			SoundManager manager = SoundManager.Instance;
			if(null != manager)
			{	// 有効時
				m_registerFlag = manager.RegisterVoiceClip(m_voiceClip);
			}
		}
		return m_registerFlag;
	}
}

using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The connection-error popup of CommonObject: a title, the owner's message, an OK button and,
/// for network errors, a second button. The callback gets "OK" or "Cancel".
/// </summary>
public class PopupManager : MonoBehaviour {
	public enum PopupType {
		OKOnly,			// OKのみ
		Network,		// OKとキャンセル（通信エラー）
	}

	public Text			m_Title;			// タイトル
	public Button		m_OkButton;			// OK
	public Button		m_CancelButton;		// キャンセル（Networkのみ）
	public GameObject	m_DebugInfo;		// デバッグ情報（ユーザーID、URL、APIなど）

	/// <summary>
	/// Puts the popup on top in the owner's canvas. isDispInfo shows the owner's message, isDebug
	/// the debug lines; the callback gets the button pressed, and the popup stays open until Close.
	/// </summary>
	public void Open(CommonObject owner, PopupType popupType, string title, bool isDispInfo, bool isDebug, Action<string> callback) {
		transform.SetParent(owner.transform, false);
		transform.SetAsLastSibling();
		m_Title.text = title;
		owner.m_Info.gameObject.SetActive(isDispInfo);
		m_DebugInfo.SetActive(isDebug);
		m_CancelButton.gameObject.SetActive(popupType == PopupType.Network);

		m_OkButton.onClick.RemoveAllListeners();
		m_OkButton.onClick.AddListener(() => callback("OK"));
		m_CancelButton.onClick.RemoveAllListeners();
		m_CancelButton.onClick.AddListener(() => callback("Cancel"));

		gameObject.SetActive(true);
	}

	public void Close() {
		gameObject.SetActive(false);
	}
}

namespace SE.NetClient {
	using System;
	using System.Collections;
	using UnityEngine;

	/// <summary>
	/// GETs a URL on the owner's coroutine, retrying a failed request a few times, then calls back
	/// once: Success with the finished WWW, or Error with null when every try failed.
	/// </summary>
	public class AutoRetryWWWClient {
		public enum EndState {
			Success,
			Error,
		}

		private const int RETRY_MAX = 3;
		private const float RETRY_WAIT = 1.0f;		// 秒

		public AutoRetryWWWClient(MonoBehaviour owner, string url, string param, Action<EndState, WWW> callback) {
			if(!string.IsNullOrEmpty(param)) {
				url += "?" + param;
			}
			owner.StartCoroutine(Get(url, callback));
		}

		private IEnumerator Get(string url, Action<EndState, WWW> callback) {
			for(int i = 0; i <= RETRY_MAX; i++) {
				if(i > 0) {
					yield return new WaitForSeconds(RETRY_WAIT);
				}
				WWW www = new WWW(url);
				yield return www;
				if(www.error == null) {
					callback(EndState.Success, www);
					yield break;
				}
				Debug.Log("AutoRetryWWWClient: " + url + " " + www.error);
			}
			callback(EndState.Error, null);
		}
	}
}

namespace SE.NetClient {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using UnityEngine;

	/// <summary>
	/// Called when a request fails (res null) or the server answers rc != 0.
	/// </summary>
	public delegate void errorCallBack(DataBase.DB_Result res);

	/// <summary>
	/// Every call to the game server. Each API method queues a form POST (field "api" is the
	/// method's name, then the arguments the server reads; user_id where the call needs one);
	/// requests go out one at a time. A reply with rc 0 or 6 goes to the call's callback, or
	/// is kept under its key for GetMasterTable; a failed request or another rc goes to the error
	/// callback instead.
	/// </summary>
	public class ServerControl : MonoBehaviour {
		private class Request {
			public WWWForm form = new WWWForm();
			public string key;
			public Action<string> callback;
		}

		// The head of every reply, with the server's clock.
		[Serializable]
		private class Reply : DataBase.DB_Result {
			public string server_time;
		}

		private static ServerControl instance;
		/// <summary>
		/// Found in the scene, or made on first use on its own object that outlives scene loads.
		/// </summary>
		public static ServerControl Instance {
			get {
				if(instance == null) {
					instance = (ServerControl)FindObjectOfType(typeof(ServerControl));
				}
				if(instance == null) {
					GameObject go = new GameObject("ServerControl");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<ServerControl>();
				}
				return instance;
			}
		}

		private List<Request> queue = new List<Request>();
		private Request current;		// in flight
		private Dictionary<string, string> texts = new Dictionary<string, string>();
		private errorCallBack errorCB;
		private TimeSpan serverOffset = TimeSpan.Zero;

		/// <summary>
		/// The server's clock: the local clock moved by the difference seen in the last reply.
		/// </summary>
		public DateTime ServerTime {
			get { return DateTime.Now + serverOffset; }
		}

		public void SetErrorCallBack(errorCallBack callback = null) {
			errorCB = callback;
		}

		/// <summary>
		/// True when no request is queued or in flight.
		/// </summary>
		public bool isConnect() {
			return current == null && queue.Count == 0;
		}

		public void AllDelQueue() {
			queue.Clear();
		}

		/// <summary>
		/// Forgets the request in flight (its reply is dropped) and goes on with the queue.
		/// </summary>
		public void ForceConnectStateClear() {
			current = null;
			Next();
		}

		//----------------------------------------------------------
		// Requests

		private Request NewRequest(string api, bool withUser) {
			Request r = new Request();
			r.form.AddField("api", api);
			if(withUser) {
				r.form.AddField("user_id", UserParameter.Instance.UserID.ToString());
			}
			return r;
		}

		private void Send(Request r, params object[] fields) {
			for(int i = 0; i < fields.Length; i += 2) {
				object v = fields[i + 1];
				// Numbers go out with the dot that the server reads, whatever the device's language.
				r.form.AddField((string)fields[i], v == null ? string.Empty : Convert.ToString(v, CultureInfo.InvariantCulture));
			}
			queue.Add(r);
			if(current == null) {
				Next();
			}
		}

		private void Call(string api, Action<string> callback, params object[] fields) {
			Request r = NewRequest(api, true);
			r.callback = callback;
			Send(r, fields);
		}

		/// <summary>
		/// Queues the fetch of a master table group; IsConnectEnd(name) and GetText(name) read it.
		/// </summary>
		public void GetMasterTable(int table_group_id, string name) {
			texts.Remove(name);
			Request r = NewRequest("GetMasterTable", false);
			r.key = name;
			Send(r, "table_group_id", table_group_id);
		}

		public bool IsConnectEnd(string name) {
			return texts.ContainsKey(name);
		}

		public string GetText(string name) {
			string text;
			texts.TryGetValue(name, out text);
			return text;
		}

		public void CreateUserID(string name, string p1, Action<string> callback) {
			Request r = NewRequest("CreateUserID", false);
			r.callback = callback;
			Send(r, "name", name, "social_id", p1);
		}

		public void GetUserInfo(int[] user_ids, uint p1, string p2, Action<string> callback) {
			Call("GetUserInfo", callback, "user_ids", "[" + string.Join(",", Array.ConvertAll(user_ids, id => id.ToString())) + "]");
		}

		public void RegistTakeOverInfo(string userId, string password, object p2, Action<string> callback) {
			Request r = NewRequest("RegistTakeOverInfo", false);
			r.callback = callback;
			Send(r, "user_id", userId, "password", password);
		}

		public void TakeOverExe(string userId, string password, string p2, string p3, Action<string> callback) {
			Request r = NewRequest("TakeOverExe", false);
			r.callback = callback;
			Send(r, "take_over_id", userId, "password", password);
		}

		public void SetPlayerAndEntry(Dictionary<string, string> sendQueue, double gameMat, int p2, int p3, int island_id, int island_id_max, int tower_num, object p7, Action<string> callback) {
			Call("SetPlayerAndEntry", callback, "player_list", Utility.Json.Serialize(sendQueue), "add_material", gameMat,
				"island_id", island_id, "island_id_max", island_id_max, "tower_num", tower_num);
		}

		public void SetTutorialData(short tutorial_id, string tutorial_flag_list, int p2, int p3, int tutorial_add_jewel, object p5, Action<string> callback) {
			Call("SetTutorialData", callback, "tutorial_id", tutorial_id, "tutorial_flag_list", tutorial_flag_list, "add_jewel", tutorial_add_jewel);
		}

		/// <summary>
		/// -1 leaves an option unchanged.
		/// </summary>
		public void SetOption(int bgm_volume, int se_volume, int voice_volume, short scroll_button, int push_disable, int facebook_disable, int twitter_disable, int stp_disable, object p8, Action<string> callback) {
			Call("SetOption", callback, "bgm_volume", bgm_volume, "se_volume", se_volume, "voice_volume", voice_volume, "scroll_button", scroll_button,
				"push_disable", push_disable, "facebook_disable", facebook_disable, "twitter_disable", twitter_disable, "stp_disable", stp_disable);
		}

		/// <summary>
		/// add_jewel is the change of jewels: the continue's price as a negative number.
		/// </summary>
		public void SetContinue(double addMaterial, int p1, int add_jewel, object p3, Action<string> callback) {
			Call("SetContinue", callback, "add_material", addMaterial, "add_jewel", add_jewel);
		}

		public void useItem(int item_id, int player_id, int item_num, object p3, Action<string> callback) {
			Call("useItem", callback, "item_id", item_id, "player_id", player_id, "item_num", item_num);
		}

		public void updateBP(object p0, Action<string> callback) {
			Call("updateBP", callback);
		}

		/// <summary>
		/// items: it_tpN, it_idN, it_nmN (item type, id, count), it_lvN, it_exN for N = 1, 2, ...
		/// </summary>
		public void GetItem(int p0, int p1, int p2, Dictionary<string, string> items, object p4, Action<string> callback) {
			Call("GetItem", callback, "item_list", Utility.Json.Serialize(items));
		}

		public void ExecuteAndRegisterGacha(int gachaId, int gachaNum, int spend_jewel, int spend_material, double addMaterial, int tutorialId, object p6, Action<string> callback) {
			Call("ExecuteAndRegisterGacha", callback, "gacha_id", gachaId, "gacha_num", gachaNum, "spend_jewel", spend_jewel,
				"spend_material", spend_material, "add_material", addMaterial, "tutorial_id", tutorialId);
		}

		public void BattleResult(int mapId, int stageId, Dictionary<string, string> itemList, object p3, Action<string> callback) {
			Call("BattleResult", callback, "map_id", mapId, "stage_id", stageId, "item_list", Utility.Json.Serialize(itemList));
		}

		public void PurchaseChargingMoney(string id, int mflag, string receipt, string signature, string buydate, string p5, Action<string> callback) {
			Call("PurchaseChargingMoney", callback, "product_id", id, "mflag", mflag, "receipt", receipt, "signature", signature, "buydate", buydate);
		}

		//----------------------------------------------------------
		// Connection

		private string Url() {
			if(Define.server_dir == 1) {
				return Define.dev_server_url;
			} else if(Define.server_dir == 2) {
				return Define.stg_server_url;
			}
			return Define.prod_server_url;
		}

		private void Next() {
			if(current != null || queue.Count == 0) {
				return;
			}
			current = queue[0];
			queue.RemoveAt(0);
			StartCoroutine(Connect(current));
		}

		private IEnumerator Connect(Request r) {
			WWW www = new WWW(Url(), r.form.data);
			yield return www;
			// Dropped by ForceConnectStateClear.
			if(r != current) {
				yield break;
			}
			current = null;

			Reply res = null;
			if(www.error == null) {
				res = Utility.Json.Deserialize<Reply>(www.text);
			}
			if(res != null && !string.IsNullOrEmpty(res.server_time)) {
				serverOffset = DateTime.Parse(res.server_time) - DateTime.Now;
			}
			// rc 6 (a refusal with its err code, e.g. E-0064 for a wrong take-over password) is the
			// call's to handle: its callback tells it apart (UsrIdWin, PurchaseManager2).
			if(res == null || res.rc != 0 && res.rc != 6) {
				Debug.Log("ServerControl: " + (www.error ?? www.text));
				if(errorCB != null) {
					errorCB(res);
				}
			} else if(r.key != null) {
				texts[r.key] = www.text;
			} else if(r.callback != null) {
				r.callback(www.text);
			}
			Next();
		}
	}
}

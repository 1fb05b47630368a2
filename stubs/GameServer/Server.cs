// Stand-in for the game's server: answers the API calls that SE.NetClient.ServerControl POSTs
// (form field "api" names the call) from an in-memory per-user store and master.json, and serves
// placeholder voice packs and asset bundles. Reached through the http_proxy setting, by path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>One player's records, as the replies send them (field names of DataBase/Db.cs).</summary>
	public class User
	{
		public int Id;
		public JObject Entry;
		public JObject Option;
		public List<JObject> Players = new List<JObject>();
		public List<JObject> Formations = new List<JObject>();
		public List<JObject> Items = new List<JObject>();
		public List<JObject> Collections = new List<JObject>();
		public List<JObject> BattleMaps = new List<JObject>();
		public string TakeOverId;
		public string TakeOverPassword;

		public int ItemNum(int itemId)
		{
			JObject it = Items.FirstOrDefault(i => (int)i["item_id"] == itemId);
			return it == null ? 0 : (int)it["item_num"];
		}
	}

	public class Server : IDisposable
	{
		const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
		const int BpRecoverySeconds = 10 * 60;	// Define.BP_RECOVERY_TIME
		const int TicketItemId = 2;				// the roulette ticket (RouletteWin)
		const int ApPotionItemId = 3;			// the AP recovery item (Define.ITEM.AP_POTION)

		public int Port { get; private set; }
		/// <summary>The store: every user by user id.</summary>
		public Dictionary<int, User> Users = new Dictionary<int, User>();
		/// <summary>Every API request received, as its form fields.</summary>
		public List<Dictionary<string, string>> Requests = new List<Dictionary<string, string>>();
		public JObject Master;

		WebApplication app;
		Random random = new Random();
		int nextPlayerId = 1;
		Dictionary<string, Func<Dictionary<string, string>, JObject>> apis;

		public static Server Start(int port)
		{
			Server s = new Server();
			s.Port = port;
			s.Master = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "master.json")));
			s.apis = new Dictionary<string, Func<Dictionary<string, string>, JObject>> {
				{ "CreateUserID", s.CreateUserID }, { "GetUserInfo", s.GetUserInfo }, { "RegistTakeOverInfo", s.RegistTakeOverInfo },
				{ "TakeOverExe", s.TakeOverExe }, { "GetMasterTable", s.GetMasterTable }, { "SetPlayerAndEntry", s.SetPlayerAndEntry },
				{ "SetTutorialData", s.SetTutorialData }, { "SetOption", s.SetOption }, { "SetContinue", s.SetContinue },
				{ "useItem", s.UseItem }, { "updateBP", s.UpdateBP }, { "GetItem", s.GetItem },
				{ "ExecuteAndRegisterGacha", s.ExecuteAndRegisterGacha }, { "BattleResult", s.BattleResult },
				{ "PurchaseChargingMoney", s.PurchaseChargingMoney },
			};
			WebApplicationBuilder b = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
			b.Logging.ClearProviders();
			b.WebHost.UseUrls("http://127.0.0.1:" + port);
			s.app = b.Build();
			s.app.Run(s.Answer);
			s.app.StartAsync().Wait();
			return s;
		}

		/// <summary>Blocks until the process is told to stop (Ctrl+C, SIGTERM).</summary>
		public void WaitForShutdown()
		{
			app.WaitForShutdown();
		}

		public void Dispose()
		{
			app.StopAsync().Wait();
		}

		// Proxied requests keep their original path: the API endpoint, voice packs, asset bundles.
		async Task Answer(HttpContext ctx)
		{
			string path = ctx.Request.Path.Value ?? "";
			if (path.EndsWith("/api_call.php")) {
				string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
				Dictionary<string, string> form = QueryHelpers.ParseQuery(body).ToDictionary(kv => kv.Key, kv => kv.Value.ToString());
				ctx.Response.ContentType = "application/json";
				await ctx.Response.WriteAsync(Call(form).ToString(Formatting.None));
			} else if (path.Contains("/AssetBundles/")) {
				await ctx.Response.Body.WriteAsync(Encoding.ASCII.GetBytes("placeholder " + Path.GetFileName(path) + "\n"));
			} else {
				ctx.Response.StatusCode = 404;
			}
		}

		/// <summary>Runs one API call and returns its reply: the reply class's lists and rc, err, err_p, server_time.</summary>
		JObject Call(Dictionary<string, string> f)
		{
			JObject res;
			lock (this) {
				Requests.Add(f);
				Func<Dictionary<string, string>, JObject> api;
				res = apis.TryGetValue(Str(f, "api"), out api) ? api(f) : Error(1, "E-0001");
			}
			if (res["rc"] == null) res["rc"] = 0;
			if (res["err"] == null) res["err"] = "";
			res["err_p"] = "";
			res["server_time"] = Now();
			return res;
		}

		static string Now() { return DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture); }
		static string Str(Dictionary<string, string> f, string k) { string v; return f.TryGetValue(k, out v) ? v : ""; }
		static int Int(Dictionary<string, string> f, string k) { int v; return int.TryParse(Str(f, k), out v) ? v : 0; }
		static double Num(Dictionary<string, string> f, string k) { double v; return double.TryParse(Str(f, k), out v) ? v : 0; }
		static JObject Error(int rc, string err) { return new JObject { ["rc"] = rc, ["err"] = err }; }
		static JArray Arr(IEnumerable<JObject> rows) { return new JArray(rows.Select(r => (JObject)r.DeepClone())); }
		static JArray Arr(JObject row) { return new JArray(row.DeepClone()); }

		User UserOf(Dictionary<string, string> f)
		{
			User u;
			return Users.TryGetValue(Int(f, "user_id"), out u) ? u : null;
		}

		JArray Table(int group, string name) { return (JArray)Master[group.ToString()][name]; }

		// --- records ---------------------------------------------------------------------------

		static double Material(User u) { return double.Parse((string)u.Entry["game_material_"], CultureInfo.InvariantCulture); }
		static void AddMaterial(User u, double add) { u.Entry["game_material_"] = (Material(u) + add).ToString(CultureInfo.InvariantCulture); }

		void AddItem(User u, int itemId, int num)
		{
			JObject it = u.Items.FirstOrDefault(i => (int)i["item_id"] == itemId);
			if (it == null) u.Items.Add(new JObject { ["user_id"] = u.Id, ["item_id"] = itemId, ["item_num"] = num });
			else it["item_num"] = (int)it["item_num"] + num;
		}

		JObject NewPlayer(User u, int characterId)
		{
			JToken fp = Table(2, "mst_forge_param").FirstOrDefault(p => (int)p["char_id"] == characterId && (int)p["forge_id"] == 1);
			float hp = fp == null ? 100 : (float)fp["hp"];
			return new JObject {
				["player_id"] = nextPlayerId++, ["user_id"] = u.Id, ["character_id"] = characterId, ["hp"] = hp, ["hp_max"] = hp,
				["cont_ad"] = 0, ["max_level_num"] = 1, ["move_level"] = 1, ["work_level"] = 1, ["stamina_level"] = 1,
				["recovery_level"] = 1, ["temo_level"] = 1, ["temo_count"] = 0, ["temo_max_count"] = 0, ["move_offset"] = 0,
				["work_offset"] = 0, ["stamina_offset"] = 0, ["recovery_offset"] = 0, ["temo_offset"] = 0,
				["temo_recovery_date"] = Now(), ["change_flag"] = 0, ["server_up_flag"] = 0, ["command_enabled"] = true,
				["is_tired"] = false, ["is_attribute_match"] = false, ["invalid"] = 0,
			};
		}

		// Gives one item by its item_type (Define.ITEM_TYPE_*): 1 item, 2 character, 13 paid jewel,
		// 14 free jewel, 15 material, 16 orb. A character the user lacks becomes a new player and
		// enters the collection.
		void Give(User u, int type, int id, int num)
		{
			switch (type) {
			case 1: AddItem(u, id, num); break;
			case 2:
				if (!u.Players.Any(p => (int)p["character_id"] == id)) u.Players.Add(NewPlayer(u, id));
				if (!u.Collections.Any(c => (int)c["item_type"] == 2 && (int)c["item_id"] == id))
					u.Collections.Add(new JObject { ["user_id"] = u.Id, ["item_type"] = 2, ["item_id"] = id, ["new_flag"] = 1 });
				break;
			case 13: u.Entry["social_jewel"] = (int)u.Entry["social_jewel"] + num; break;
			case 14: u.Entry["game_jewel"] = (int)u.Entry["game_jewel"] + num; break;
			case 15: AddMaterial(u, num); break;
			case 16: u.Entry["game_orb"] = (int)u.Entry["game_orb"] + num; break;
			}
		}

		// Items sent as one JSON field: it_tpN / it_idN / it_nmN for N = 1, 2, ...
		void GiveList(User u, string json)
		{
			JObject list = JObject.Parse(json == "" ? "{}" : json);
			for (int n = 1; list["it_tp" + n] != null; n++)
				Give(u, (int)list["it_tp" + n], (int)list["it_id" + n], (int)list["it_nm" + n]);
		}

		// Takes jewels, free ones (game_jewel) first; false when both together are too few.
		static bool TakeJewels(User u, int n)
		{
			int game = (int)u.Entry["game_jewel"], social = (int)u.Entry["social_jewel"];
			if (game + social < n) return false;
			int fromGame = Math.Min(game, n);
			u.Entry["game_jewel"] = game - fromGame;
			u.Entry["social_jewel"] = social - (n - fromGame);
			return true;
		}

		// --- APIs --------------------------------------------------------------------------------
		// rc as Protocol.ReturnCode names them: 3 no such data, 5 too few items (the gacha's material
		// too), 12 too few jewels; and 6 auth.

		JObject CreateUserID(Dictionary<string, string> f)
		{
			User u = new User { Id = Users.Count == 0 ? 1 : Users.Keys.Max() + 1 };
			string now = Now();
			u.Entry = new JObject {
				["user_id"] = u.Id, ["social_id"] = Str(f, "social_id"), ["mail_address"] = "", ["password"] = "",
				["user_name"] = Str(f, "name"), ["tutorial_id"] = 0, ["tutorial_flag_list"] = "", ["game_money"] = 0,
				["social_money"] = 0, ["game_orb"] = 0, ["game_jewel"] = 0, ["social_jewel"] = 0, ["irregular_login_count"] = 0,
				["game_material_"] = "0", ["bp"] = 5, ["bp_max"] = 5, ["world_id"] = 1, ["island_id_max"] = 1, ["island_id"] = 1,
				["tower_num"] = 0, ["transfer_version_info"] = 0, ["normal_login_count"] = 1, ["mobile_flag"] = 2,
				["test_terminal"] = 0, ["last_call_api"] = "CreateUserID", ["gender"] = 0, ["age"] = 0, ["buy_money"] = 0,
				["area_change1_char"] = 0, ["area_change2_char"] = 0, ["area_change3_char"] = 0, ["server_up_flag"] = 0,
				["invalid"] = 0, ["last_bp_edit"] = now, ["last_login"] = now, ["birthday"] = "", ["last_buy_date"] = "",
				["boost_start_date"] = "", ["area_change1_start_date"] = "", ["area_change2_start_date"] = "",
				["area_change3_start_date"] = "", ["created"] = now, ["modified"] = now,
			};
			u.Option = new JObject {
				["user_id"] = u.Id, ["bgm_volume"] = 100, ["se_volume"] = 100, ["voice_volume"] = 100, ["push_disable"] = 0,
				["scroll_button"] = 0, ["facebook_disable"] = 0, ["twitter_disable"] = 0, ["stp_disable"] = 0, ["safe_disable"] = 0,
			};
			for (int i = 1; i <= 4; i++)
				u.Formations.Add(new JObject {
					["user_id"] = u.Id, ["form_id"] = i, ["status"] = i == 1 ? 1 : 0, ["player_id_1"] = 0, ["player_id_2"] = 0,
					["player_id_3"] = 0, ["player_id_4"] = 0, ["player_id_5"] = 0,
				});
			Users[u.Id] = u;
			return new JObject { ["uid"] = u.Id };
		}

		JObject GetUserInfo(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			return new JObject {
				["usr_entry"] = Arr(u.Entry), ["usr_player"] = Arr(u.Players), ["usr_formation"] = Arr(u.Formations),
				["usr_item"] = Arr(u.Items), ["usr_collection"] = Arr(u.Collections), ["usr_option"] = Arr(u.Option),
				["usr_battle_map"] = Arr(u.BattleMaps),
			};
		}

		// Issues the user's take-over id (kept on later calls) and stores the password.
		JObject RegistTakeOverInfo(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			if (u.TakeOverId == null) {
				const string chars = "abcdefghijkmnpqrstuvwxyz23456789";
				u.TakeOverId = new string(Enumerable.Range(0, 10).Select(i => chars[random.Next(chars.Length)]).ToArray());
			}
			u.TakeOverPassword = Str(f, "password");
			return new JObject { ["udata"] = u.TakeOverId };
		}

		JObject TakeOverExe(Dictionary<string, string> f)
		{
			User u = Users.Values.FirstOrDefault(o => o.TakeOverId == Str(f, "take_over_id") && o.TakeOverPassword == Str(f, "password"));
			if (u == null) return Error(6, "E-0064");
			return new JObject { ["uid"] = u.Id };
		}

		JObject GetMasterTable(Dictionary<string, string> f)
		{
			JObject group = Master[Str(f, "table_group_id")] as JObject;
			return group == null ? Error(3, "E-0003") : (JObject)group.DeepClone();
		}

		// Players sent as one JSON field: plidN with its levels, offsets and hp (UserParameter.MakeServerUpDataForPlayer).
		JObject SetPlayerAndEntry(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			JObject list = JObject.Parse(Str(f, "player_list") == "" ? "{}" : Str(f, "player_list"));
			string[] ints = { "wklv:work_level", "mvlv:move_level", "stlv:stamina_level", "rclv:recovery_level", "tmlv:temo_level",
				"tmcnt:temo_count", "tmmax:temo_max_count", "tmofs:temo_offset", "lvmax:max_level_num" };
			string[] floats = { "mvofs:move_offset", "wkofs:work_offset", "stofs:stamina_offset", "rcofs:recovery_offset", "hp:hp", "hpmax:hp_max" };
			for (int n = 1; list["plid" + n] != null; n++) {
				JObject p = u.Players.FirstOrDefault(o => (int)o["player_id"] == (int)list["plid" + n]);
				if (p == null) continue;
				foreach (string k in ints) p[k.Split(':')[1]] = int.Parse((string)list[k.Split(':')[0] + n]);
				foreach (string k in floats) p[k.Split(':')[1]] = float.Parse((string)list[k.Split(':')[0] + n]);
			}
			AddMaterial(u, Num(f, "add_material"));
			u.Entry["island_id"] = Int(f, "island_id");
			u.Entry["island_id_max"] = Int(f, "island_id_max");
			u.Entry["tower_num"] = Int(f, "tower_num");
			return new JObject { ["usr_entry"] = Arr(u.Entry) };
		}

		JObject SetTutorialData(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			u.Entry["tutorial_id"] = Int(f, "tutorial_id");
			u.Entry["tutorial_flag_list"] = Str(f, "tutorial_flag_list");
			u.Entry["game_jewel"] = (int)u.Entry["game_jewel"] + Int(f, "add_jewel");
			return new JObject { ["usr_entry"] = Arr(u.Entry) };
		}

		// -1 leaves an option as it is.
		JObject SetOption(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			foreach (string k in new[] { "bgm_volume", "se_volume", "voice_volume", "scroll_button", "push_disable", "facebook_disable", "twitter_disable", "stp_disable" })
				if (Int(f, k) != -1) u.Option[k] = Int(f, k);
			return new JObject { ["usr_option"] = Arr(u.Option) };
		}

		// add_jewel is negative: the continue's price.
		JObject SetContinue(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			if (!TakeJewels(u, -Int(f, "add_jewel"))) return Error(12, "E-0012");
			AddMaterial(u, Num(f, "add_material"));
			return new JObject { ["usr_entry"] = Arr(u.Entry) };
		}

		// The AP recovery item refills bp and the reply then carries the entry (one object, as
		// useItem_Res has it); other items act on the client's side.
		JObject UseItem(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			int id = Int(f, "item_id"), num = Int(f, "item_num");
			if (u.ItemNum(id) < num) return Error(5, "E-0005");
			AddItem(u, id, -num);
			JObject res = new JObject { ["item_list"] = Arr(u.Items), ["char_list"] = Arr(u.Players) };
			if (id == ApPotionItemId) {
				u.Entry["bp"] = u.Entry["bp_max"];
				u.Entry["last_bp_edit"] = Now();
				res["usr_entry"] = u.Entry.DeepClone();
			}
			return res;
		}

		// One bp per Define.BP_RECOVERY_TIME since last_bp_edit, up to bp_max.
		JObject UpdateBP(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			DateTime last = DateTime.ParseExact((string)u.Entry["last_bp_edit"], TimeFormat, CultureInfo.InvariantCulture);
			int bp = (int)u.Entry["bp"], max = (int)u.Entry["bp_max"];
			int gained = (int)((DateTime.Now - last).TotalSeconds / BpRecoverySeconds);
			if (bp >= max) u.Entry["last_bp_edit"] = Now();
			else if (gained > 0) {
				u.Entry["bp"] = Math.Min(max, bp + gained);
				u.Entry["last_bp_edit"] = (bp + gained >= max ? DateTime.Now : last.AddSeconds(gained * BpRecoverySeconds)).ToString(TimeFormat, CultureInfo.InvariantCulture);
			}
			return new JObject { ["usr_entry"] = Arr(u.Entry) };
		}

		JObject GetItem(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			GiveList(u, Str(f, "item_list"));
			return new JObject { ["item_list"] = Arr(u.Items), ["usr_entry"] = Arr(u.Entry), ["char_list"] = Arr(u.Players), ["collection_list"] = Arr(u.Collections) };
		}

		// Charges by the gacha's cost_type: 0 spend_material material, 1 spend_material free jewels
		// (game_jewel), both with spend_jewel paid ones, as the client computed them; 2 spend_amount
		// roulette tickets per draw, counted here (the client sends 0 and 0). Then draws gacha_num
		// prizes: slot k by item_idk_rate, the prize being the k-th mst_gacha_item row whose
		// gacha_item_id is the gacha's id.
		JObject ExecuteAndRegisterGacha(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			int gachaId = Int(f, "gacha_id"), num = Int(f, "gacha_num");
			JToken gacha = Table(3, "mst_gacha").FirstOrDefault(g => (int)g["gacha_id"] == gachaId);
			if (gacha == null) return Error(3, "E-0003");
			int spendJewel = Int(f, "spend_jewel"), spendMaterial = Int(f, "spend_material"), costType = (int)gacha["cost_type"];
			int tickets = (int)gacha["spend_amount"] * num;
			double add = Num(f, "add_material");
			if (costType == 0 && Material(u) + add < spendMaterial || costType == 2 && u.ItemNum(TicketItemId) < tickets)
				return Error(5, "E-0005");
			if ((int)u.Entry["social_jewel"] < spendJewel || costType == 1 && (int)u.Entry["game_jewel"] < spendMaterial)
				return Error(12, "E-0012");
			AddMaterial(u, add);
			if (costType == 0) AddMaterial(u, -spendMaterial);
			if (costType == 1) u.Entry["game_jewel"] = (int)u.Entry["game_jewel"] - spendMaterial;
			if (costType == 2) AddItem(u, TicketItemId, -tickets);
			u.Entry["social_jewel"] = (int)u.Entry["social_jewel"] - spendJewel;

			JToken[] prizes = Table(3, "mst_gacha_item").Where(g => (int)g["gacha_item_id"] == gachaId).ToArray();
			float[] rates = Enumerable.Range(1, 10).Select(k => (float)gacha["item_id" + k + "_rate"]).ToArray();
			JArray drawn = new JArray();
			for (int i = 0; i < num; i++) {
				double r = random.NextDouble() * rates.Sum();
				int k = 0;
				while (k < 9 && (r -= rates[k]) >= 0) k++;
				while (k >= prizes.Length || rates[k] == 0) k--;
				JToken p = prizes[k];
				Give(u, (int)p["item_type"], (int)p["item_id"], (int)p["gacha_output_num"]);
				drawn.Add(new JObject { ["gacha_item_id"] = gachaId, ["item_type"] = p["item_type"], ["item_id"] = p["item_id"], ["gacha_output_num"] = p["gacha_output_num"] });
			}
			u.Entry["tutorial_id"] = Int(f, "tutorial_id");
			return new JObject {
				["gacha_item"] = drawn, ["char_list"] = Arr(u.Players), ["item_list"] = Arr(u.Items), ["usr_entry"] = Arr(u.Entry),
				["collection_list"] = Arr(u.Collections),
			};
		}

		// Gives the battle's items and records the stage as cleared: the user's one battle map row
		// holds the furthest map and how many of its stages (in master order) are cleared.
		JObject BattleResult(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			int mapId = Int(f, "map_id"), stageId = Int(f, "stage_id");
			List<JToken> stages = Table(6, "mst_battle_stage").Where(s => (int)s["map_id"] == mapId).ToList();
			int cleared = stages.FindIndex(s => (int)s["stage_id"] == stageId) + 1;
			if (cleared == 0) return Error(3, "E-0003");
			GiveList(u, Str(f, "item_list"));
			if (u.BattleMaps.Count == 0)
				u.BattleMaps.Add(new JObject { ["user_id"] = u.Id, ["world_id"] = 1, ["map_id"] = mapId, ["stage_clear"] = cleared });
			else {
				JObject bm = u.BattleMaps[0];
				if (mapId > (int)bm["map_id"]) { bm["map_id"] = mapId; bm["stage_clear"] = cleared; }
				else if (mapId == (int)bm["map_id"] && cleared > (int)bm["stage_clear"]) bm["stage_clear"] = cleared;
			}
			return new JObject {
				["item_list"] = Arr(u.Items), ["usr_entry"] = Arr(u.Entry), ["char_list"] = Arr(u.Players),
				["collection_list"] = Arr(u.Collections), ["battle_map_list"] = Arr(u.BattleMaps),
			};
		}

		// Adds the bought pack's jewels (jewel_num of its mst_social_money_shop row) to the paid ones.
		JObject PurchaseChargingMoney(Dictionary<string, string> f)
		{
			User u = UserOf(f);
			if (u == null) return Error(3, "E-0003");
			JToken pack = Table(3, "mst_social_money_shop").FirstOrDefault(s => (string)s["product_id"] == Str(f, "product_id"));
			if (pack == null) return Error(3, "E-0003");
			u.Entry["social_jewel"] = (int)u.Entry["social_jewel"] + (int)pack["jewel_num"];
			u.Entry["last_buy_date"] = Str(f, "buydate");
			return new JObject { ["usr_entry"] = u.Entry.DeepClone() };
		}
	}
}

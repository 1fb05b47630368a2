using UnityEngine;
using AssetBundles;

/// <summary>
/// Asset-bundle loads into a table of slots: a load goes into the slot the caller names, whose
/// status (none, now_loading, loaded, object_not_found) the caller polls before it takes the
/// object or object array. ABMLoader does the loading on an object of its own.
/// </summary>
public class ABMManager {
	private static ABMM_RECEIVE_OBJECT[] objects = null;	// 受信スロット
	private static ABMLoader loader = null;

	/// <summary>
	/// Makes objects_size empty slots and points the asset bundles at the server of
	/// Define.ab_server_dir (1 dev, 2 staging, else production).
	/// </summary>
	public static void Initialize(int objects_size) {
		objects = new ABMM_RECEIVE_OBJECT[objects_size];
		for (int i = 0; i < objects_size; i++) {
			objects[i] = new ABMM_RECEIVE_OBJECT();
		}
		if (loader == null) {
			GameObject obj = new GameObject("ABMLoader");
			Object.DontDestroyOnLoad(obj);
			loader = obj.AddComponent<ABMLoader>();
		}
		if (Define.ab_server_dir == 1) {
			AssetBundleManager.SetSourceAssetBundleURL(Define.dev_ab_server_url);
		} else if (Define.ab_server_dir == 2) {
			AssetBundleManager.SetSourceAssetBundleURL(Define.stg_ab_server_url);
		} else {
			AssetBundleManager.SetSourceAssetBundleURL(Define.prod_ab_server_url);
		}
	}

	public static bool IsInitialized() {
		return objects != null;
	}

	/// <summary>
	/// Starts loading assetName of assetBundleName into slot index.
	/// </summary>
	public static void LoadAsset(string assetBundleName, string assetName, int index) {
		objects[index].clean();
		objects[index].set_status(ABMM_OBJECT_STATUS.now_loading);
		loader.load_asset(assetBundleName, assetName, index);
	}

	/// <summary>
	/// Starts loading assetName of assetBundleName with its sub-assets into slot index.
	/// </summary>
	public static void LoadAssetArray(string assetBundleName, string assetName, int index) {
		objects[index].clean();
		objects[index].set_status(ABMM_OBJECT_STATUS.now_loading);
		loader.load_asset_array(assetBundleName, assetName, index);
	}

	/// <summary>
	/// Loads the bundle alone, into no slot.
	/// </summary>
	public static void LoadAssetBundle(string assetBundleName) {
		loader.load_assetbundle(assetBundleName);
	}

	public static ABMM_OBJECT_STATUS GetObjectsStatus(int index) {
		return objects[index].get_status();
	}

	public static void SetObjectsStatus(int index, ABMM_OBJECT_STATUS status) {
		objects[index].set_status(status);
	}

	public static Object GetObjectsObj(int index) {
		return objects[index].get_obj();
	}

	public static void SetObjectsObj(int index, Object obj) {
		objects[index].set_obj(obj);
	}

	public static Object[] GetObjectsArray(int index) {
		return objects[index].get_objs();
	}

	public static void SetObjectsArray(int index, Object[] objs) {
		objects[index].set_objs(objs);
	}

	/// <summary>
	/// Empties slot index (status none).
	/// </summary>
	public static void CleanObjects(int index) {
		objects[index].clean();
	}

	/// <summary>
	/// Empties every slot; the table stays.
	/// </summary>
	public static void Clean() {
		foreach (ABMM_RECEIVE_OBJECT obj in objects) {
			obj.clean();
		}
	}

	/// <summary>
	/// Lets the table go: IsInitialized is false until Initialize.
	/// </summary>
	public static void Reset() {
		objects = null;
	}

	/// <summary>
	/// Reset, and the loader's object goes too.
	/// </summary>
	public static void DestroyAll() {
		Reset();
		if (loader != null) {
			Object.Destroy(loader.gameObject);
			loader = null;
		}
	}
}

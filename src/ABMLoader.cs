/*
 * Runs AssetBundleManager operations as coroutines and writes the results of asset loads into the
 * ABMManager buffer slot given by index. Each public method logs the call and starts a private
 * coroutine. The single and array variants mark the slot loaded and store the result, or mark it
 * object_not_found when nothing came back. The scene, bundle and manifest variants only wait for
 * their operation. Coroutines need an instance on an active GameObject.
 */
using UnityEngine;
using System.Collections;
using AssetBundles;

/// <summary>
/// アセットロードクラス
/// <br>・アセットバンドからのアセット読み込みを非同期で行い、</br>
/// <br>　非同期ローダのマネージャへ渡す</br>
/// </summary>
public class ABMLoader : MonoBehaviour {

	/// <summary>
	/// 非同期アセットロードスタート
	/// </summary>
	/// <param name="assetBundleName"></param>
	/// <param name="assetName"></param>
	/// <param name="index"></param>
	public void load_asset(string assetBundleName, string assetName, int index)
	{
		Debug.Log("come to load_asset() " + assetBundleName + ":" + assetName + ":objects[" + index + "]");
		StartCoroutine(load_asset_e(assetBundleName, assetName, index));
	}
	
	private IEnumerator load_asset_e(string assetBundleName, string assetName, int index) {
		// Load asset from assetBundle.
		AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(Object));
		// A null operation ends the coroutine without touching the slot, so its status is left
		// unchanged.
		if (request == null)
		{
			yield break;
		}
		// Waits for the operation to finish before the asset is read.
		yield return StartCoroutine(request);
		
		// Get the asset.
		Object texture = request.GetAsset<Object>();
		if (texture != null)
		{
			ABMManager.SetObjectsStatus(index, ABMM_OBJECT_STATUS.loaded);
			ABMManager.SetObjectsObj(index, texture);
		}
		else
		{
			ABMManager.SetObjectsStatus(index, ABMM_OBJECT_STATUS.object_not_found);
		}
	}

	/// <summary>
	/// 非同期配列アセットロードスタート
	/// </summary>
	/// <param name="assetBundleName"></param>
	/// <param name="assetName"></param>
	/// <param name="index"></param>
	public void load_asset_array(string assetBundleName, string assetName, int index)
	{
		Debug.Log("come to load_asset_array() " + assetBundleName + ":" + assetName + ":objects[" + index + "]");
		StartCoroutine(load_asset_array_e(assetBundleName, assetName, index));
	}
	
	private IEnumerator load_asset_array_e(string assetBundleName, string assetName, int index) {
		// Load asset from assetBundle.
		AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(Object));
		if (request == null)
		{
			yield break;
		}
		yield return StartCoroutine(request);
		
		// Get the assets.
		Object[] textures = request.GetAssets();
		// Only null counts as failure; an empty array is stored as loaded.
		if (textures != null)
		{
			ABMManager.SetObjectsStatus(index, ABMM_OBJECT_STATUS.loaded);
			ABMManager.SetObjectsArray(index, textures);
		}
		else
		{
			ABMManager.SetObjectsStatus(index, ABMM_OBJECT_STATUS.object_not_found);
		}
	}

	/// <summary>
	/// シーン(アセットバンド)の読み込みを行う
	/// </summary>
	/// <param name="assetBundleName"></param>
	/// <param name="assetName"></param>
	/// <param name="isAdditive"></param>
	public void load_scene(string assetBundleName, string assetName, bool isAdditive)
	{
		Debug.Log("come to load_scene() " + assetBundleName + ":" + assetName);
		StartCoroutine(load_scene_e(assetBundleName, assetName, isAdditive));
	}
	
	private IEnumerator load_scene_e(string assetBundleName, string assetName, bool isAdditive) {
		// シーン(アセットバンドの展開)
		AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(assetBundleName, assetName, isAdditive);
		if (request == null)
		{
			yield break;
		}
		// Nothing is written to the buffer for scenes.
		yield return StartCoroutine(request);
	}
	
	/// <summary>
	/// 次シーンを非同期で読み込む
	/// </summary>
	/// <param name="assetBundleName"></param>
	public void load_assetbundle(string assetBundleName)
	{
		Debug.Log("come to load_assetbundle() " + assetBundleName);
		// Reuses the scene coroutine with a null asset name and additive mode.
		StartCoroutine(load_scene_e(assetBundleName, null, true));
	}
	
	/// <summary>
	/// アセットバンド一覧の読み込み
	/// </summary>
	/// <param name="request"></param>
	public void load_manifest(AssetBundleLoadManifestOperation request)
	{
		Debug.Log("come to load_manifest()");
		StartCoroutine(load_manifest_e(request));
	}
	
	/// <summary>
	/// Only waits for the operation; nothing here stores the manifest.
	/// </summary>
	private IEnumerator load_manifest_e(AssetBundleLoadManifestOperation request) {
		// マニフェストファイルを非同期で読み込む(AssetBundlesマネージャへ登録用)
		// Wait for completion.
		yield return StartCoroutine(request);
	}
}

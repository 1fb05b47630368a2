// Stand-in for Unity's AssetBundleManager sample (namespace AssetBundles), with the project's own
// GetAssets() on the asset operation. Each load fetches its bundle through the engine's WWW from the
// base URL that the game sets (base + bundle name); an operation advances itself each time the
// coroutine that yields on it steps it.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles {
	public static class AssetBundleManager {
		static string baseURL = string.Empty;

		public static void SetSourceAssetBundleURL( string absolutePath ) {
			baseURL = absolutePath;
		}

		public static AssetBundleLoadAssetOperation LoadAssetAsync( string assetBundleName, string assetName, Type type ) {
			return new AssetBundleLoadAssetOperation( baseURL + assetBundleName, assetName, type );
		}

		// A null levelName only loads the bundle.
		public static AssetBundleLoadOperation LoadLevelAsync( string assetBundleName, string levelName, bool isAdditive ) {
			return new AssetBundleLoadLevelOperation( baseURL + assetBundleName, levelName, isAdditive );
		}
	}

	/// <summary>
	/// The caller yields on it (StartCoroutine): each step advances it, and it ends once IsDone.
	/// </summary>
	public abstract class AssetBundleLoadOperation : IEnumerator {
		internal string url;
		internal WWW www;
		internal AssetBundle bundle;
		internal string error;

		internal AssetBundleLoadOperation( string url ) {
			this.url = url;
			www = new WWW( url );
		}

		public object Current { get { return null; } }

		public bool MoveNext() {
			Update();
			return !IsDone();
		}

		public void Reset() {
		}

		// Takes the bundle out of the finished download, or records why there is none.
		internal bool BundleReady() {
			if( bundle != null ) return true;
			if( error != null || !www.isDone ) return false;
			if( !string.IsNullOrEmpty( www.error ) ){
				error = www.error;
			}else{
				bundle = www.assetBundle;
				if( bundle == null ) error = url + " is not a valid asset bundle.";
			}
			if( error != null ) Debug.Log( "AssetBundleManager: " + error );
			return bundle != null;
		}

		internal abstract void Update();
		internal abstract bool IsDone();
	}

	public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation {
		internal string assetName;
		internal Type type;
		internal AssetBundleRequest request;

		internal AssetBundleLoadAssetOperation( string url, string assetName, Type type ) : base( url ) {
			this.assetName = assetName;
			this.type = type;
		}

		internal override void Update() {
			if( request == null && BundleReady() ) request = bundle.LoadAssetAsync( assetName, type );
		}

		internal override bool IsDone() {
			return error != null || ( request != null && request.isDone );
		}

		public T GetAsset<T>() where T : UnityEngine.Object {
			if( request == null || !request.isDone ) return null;
			return request.asset as T;
		}

		// The asset with its sub-assets (a texture's sprites follow the texture; the engine's blank assets have none).
		public UnityEngine.Object[] GetAssets() {
			if( request == null || !request.isDone ) return null;
			return request.allAssets;
		}
	}

	// Loads the bundles' manifest asset; nothing in the game starts one.
	public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperation {
		internal AssetBundleLoadManifestOperation( string url, string assetName, Type type ) : base( url, assetName, type ) {
		}
	}

	internal class AssetBundleLoadLevelOperation : AssetBundleLoadOperation {
		string levelName;
		bool isAdditive;
		AsyncOperation operation;

		internal AssetBundleLoadLevelOperation( string url, string levelName, bool isAdditive ) : base( url ) {
			this.levelName = levelName;
			this.isAdditive = isAdditive;
		}

		internal override void Update() {
			if( operation == null && BundleReady() && levelName != null ){
				operation = SceneManager.LoadSceneAsync( levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single );
			}
		}

		internal override bool IsDone() {
			return error != null || ( bundle != null && ( levelName == null || ( operation != null && operation.isDone ) ) );
		}
	}
}

/*
 * Maps each bundle-name and asset-name pair to a slot index in the inherited object buffer, so
 * callers can ask for assets by name. getAnObject gets an existing or newly reserved slot from the
 * nested list manager. It returns the stored object when that slot is loaded; otherwise it starts
 * an asynchronous load into the slot and returns null until a later call finds it loaded. The name
 * list and the status are static and shared by all callers. Initialize must first get a positive
 * size, because assetBufferSize bounds the free-slot search.
 */
using System.Collections.Generic;
using UnityEngine;
using AssetBundles;

/// <summary>
/// アセットパック管理クラス
/// </summary>
public class ABMBufferManager : ABMManager
{
	// obj.. type of Object
	// objs.. type of Object[]
	// obj_data type of Object

	public	enum	STATUS {
		NOT_READY = 0,
		NOW_INITIALIZING,
		READY,
		BUFF_IS_FULL
	};
	
	/// <summary>
	/// Read it through the status property rather than directly, because the property promotes
	/// NOT_READY and NOW_INITIALIZING to READY.
	/// </summary>
	protected static STATUS	_status;

	public static STATUS		status
	{
		get {
			// バッファはInitializeを意識しないでも使えるようにする
			if(STATUS.NOT_READY == _status || STATUS.NOW_INITIALIZING == _status)
			{
				// The promotion checks only the base class, so a base initialized elsewhere also
				// reads READY here. BUFF_IS_FULL is never changed by this getter and stays until
				// Clean, Reset or DestroyAll overwrites it.
				if(true == ABMManager.IsInitialized())
				{
					_status = STATUS.READY;
				}
			}
			return _status;
		}
	}

	/// <summary>
	/// Stays 0 until Initialize gets a positive size, and while it is 0 no slot can be reserved.
	/// </summary>
	public	static	int		assetBufferSize = 0;

	public static STATUS Initialize(int objects_size = 100)
	{
		if(0 < objects_size)
		{
			ABMManager.Initialize(objects_size);
			_status = STATUS.NOW_INITIALIZING;
			assetBufferSize = objects_size;
		}
		else
		{
			_status = STATUS.NOT_READY;
		}
		// Returned through the property, so the result is READY if the base already reports
		// initialized.
		return status;
	}

	/// <summary>
	/// クラスの初期化が行われたかチェック
	/// </summary>
	/// <returns></returns>
	public static bool HasInitialized()
	{
		if(status == STATUS.READY || status == STATUS.BUFF_IS_FULL)
		{
			return true;
		}
		return false;
	}

	// アセットブックで指定したファイルが読み込まれているか退避されているか判定する
	public static ABMM_OBJECT_STATUS GetObjectsStatus(string a_assetBundleName, string a_assetName) {
		int	l_index = assetListManager.checkAssetIndex(a_assetBundleName, a_assetName);
		if(0 > l_index)
		{
			return ABMM_OBJECT_STATUS.none;
		}

		return GetObjectsStatus(l_index);
	}
	/// <summary>
	/// 読み込んだアセットバンドを取得する
	/// <br>アセットバッファへ情報が残っている場合はその情報を返す</br>
	/// <br>バッファへ読み込んでいない場合はアセットバンドからの非同期読み込を行う。</br>
	/// </summary>
	/// <param name="a_assetBundleName"></param>
	/// <param name="a_assetName"></param>
	/// <param name="a_isArray"></param>
	/// <returns></returns>
	public static Object[] getAnObject(string a_assetBundleName, string a_assetName, bool a_isArray)
	{
		// An existing pair gets its earlier slot back, so repeated calls with the same names keep
		// polling one slot.
		int	l_index = assetListManager.getAssetIndex(a_assetBundleName, a_assetName, a_isArray);
		if(0 > l_index)
		{	// バッファを使い切ってしまった
			// -1 means no slot below assetBufferSize is free or reclaimable.
			_status = STATUS.BUFF_IS_FULL;
			return null;
		}
		ABMM_OBJECT_STATUS l_status = GetObjectsStatus(l_index);
		if(ABMM_OBJECT_STATUS.loaded == l_status)
		{	// アセットがロード済：取り出し
			if(true == a_isArray)
			{
				return GetObjectsArray( l_index );
			}
			else
			{
				// A single object is wrapped in a one-element array so both modes share the return
				// type; a_isArray picks which accessor reads the slot.
				Object[] l_objs = { GetObjectsObj( l_index ) };
				return l_objs;
			}
		}
		else if(ABMM_OBJECT_STATUS.now_loading == l_status)
		{	// ロード中
			return null;
		}
		else if(ABMM_OBJECT_STATUS.object_not_found == l_status)
		{	// ロード失敗
			return null;
		}

		// 非同期ロードを開始する
		if(true == a_isArray)
		{
			// Reached for any other status, such as none on a freshly reserved slot.
			LoadAssetArray( a_assetBundleName, a_assetName, l_index );
		}
		else
		{
			LoadAsset( a_assetBundleName, a_assetName, l_index );
		}

		// 読みまだステータスの確認を行い、情報を取り出す
		l_status = GetObjectsStatus(l_index);
		// The object is returned only if the load has already finished. Otherwise the result is
		// null, and a later call with the same names finds the same slot.
		if(ABMM_OBJECT_STATUS.loaded == l_status)
		{	// アセットがロード済：取り出し
			if(true == a_isArray)
			{
				return GetObjectsArray( l_index );
			}
			else
			{
				Object[] l_objs = { GetObjectsObj( l_index ) };
				return l_objs;
			}
		}
		return null;
	}

	/// <summary>
	/// アセットバンドで指定したファイルを解放する
	/// </summary>
	/// <param name="a_assetBundleName"></param>
	/// <param name="a_assetName"></param>
	public static void RemoveAnBuff(string a_assetBundleName, string a_assetName) {
		int	l_index = assetListManager.checkAssetIndex(a_assetBundleName, a_assetName);
		// The slot is cleaned before its name entry is dropped; an unknown pair does nothing.
		if(0 <= l_index)
		{
			// リソースマネージャへバッファの解放を依頼する
			CleanObjects(l_index);
			// アセットリストから与えられたアセットバンドを削除する
			assetListManager.deleteAnElement(a_assetBundleName, a_assetName);
		}
	}
	
	/// <summary>
	/// バッファを全てクリア
	/// </summary>
	public static void Clean() {
		if(status == STATUS.READY || status == STATUS.BUFF_IS_FULL)
		{
			ABMManager.Clean();
			assetListManager.deleteAllElement();
			// Slots and mappings are cleared but the buffer stays usable, which also ends a
			// BUFF_IS_FULL state.
			_status = STATUS.READY;
		}
	}
	
	/// <summary>
	/// リソースバッファを開放する
	/// </summary>
	public static void Reset() {
		if(status == STATUS.READY || status == STATUS.BUFF_IS_FULL)
		{
			ABMManager.Reset();
			assetListManager.deleteAllElement();
			// Unlike Clean, this leaves NOT_READY until the getter sees the base initialized
			// again.
			_status = STATUS.NOT_READY;
		}
	}
	
	/// <summary>
	/// 継承先で全処理を実施する場合
	/// </summary>
	public static void DestroyAll() {
		ABMManager.DestroyAll();
		assetListManager.deleteAllElement();
		_status = STATUS.NOT_READY;
	}
	
	/// <summary>
	/// アセットとバッファの関係を保持するマネージャークラス
	/// </summary>
	protected class assetListManager
	{
		/// <summary>
		/// Two levels: one entry per bundle name, each holding that bundle's asset names with their
		/// slot indices.
		/// </summary>
		private class listMng_anAsstBdl
		{
			public class listMng_anAsst
			{
				public string name;
				public int buffIndex;
				public bool IsArray;	// フェイルセーフ用。運用中の変更禁止
			}

			public string name;
			public List<listMng_anAsst> asset = new List<listMng_anAsst>();
			
		}
		/// <summary>
		/// Indices stored here refer to base buffer slots, so entries and slots must be cleared
		/// together.
		/// </summary>
		private static List<listMng_anAsstBdl> _listDt = new List<listMng_anAsstBdl>();
		
		/// <summary>
		/// アセットバンドの読み込みチェック
		/// </summary>
		/// <param name="a_assetBundleName"></param>
		/// <param name="a_assetName"></param>
		/// <returns>-1: 該当なし、0以上: バッファのIndex</returns>
		public static int checkAssetIndex(string a_assetBundleName, string a_assetName)
		{
			int l_buffIndex = -1;

			foreach(listMng_anAsstBdl l_element in _listDt)
			{
				if(l_element.name == a_assetBundleName)
				{
					foreach(listMng_anAsstBdl.listMng_anAsst l_element2 in l_element.asset)
					{
						if(l_element2.name == a_assetName)
						{
							l_buffIndex = l_element2.buffIndex;
							break;
						}
					}
					// Stops at the first bundle with a matching name, whether or not the asset was
					// found in it.
					break;
				}
			}

			return l_buffIndex;
		}

		/// <summary>
		/// アセットバンドで指定したアセットがバッファに読み込まれているか確認し、ない場合は空き領域を割り当てる
		/// </summary>
		/// <param name="a_assetBundleName"></param>
		/// <param name="a_assetName"></param>
		/// <param name="a_isArray"></param>
		/// <returns>-1: 空いていない、0以上: バッファのIndex</returns>
		public static int getAssetIndex(string a_assetBundleName, string a_assetName, bool a_isArray)
		{
			int l_buffIndex = -1;
			int l_index = -1;
			
			foreach(listMng_anAsstBdl l_anAsstBdl in _listDt)
			{
				if(l_anAsstBdl.name == a_assetBundleName)
				{
					foreach(listMng_anAsstBdl.listMng_anAsst l_anAsst in l_anAsstBdl.asset)
					{
						if(l_anAsst.name == a_assetName)
						{
							l_buffIndex = l_anAsst.buffIndex;
							break;
						}
					}

					// Bundle known but asset not: a slot is reserved and the asset added, or -1 is
					// returned with the list unchanged.
					if(-1 == l_buffIndex)
					{
						// AssetBundleNameはあるが、AssetNameが登録されていない場合
						l_index = getIndexOfEmptyBuffer();
						if(0 <= l_index)
						{	// 空き枠があるのでバッファに登録する
							listMng_anAsstBdl.listMng_anAsst l_asstBuffInfo = new listMng_anAsstBdl.listMng_anAsst();
							l_asstBuffInfo.name = a_assetName;
							l_asstBuffInfo.buffIndex = l_index;
							l_asstBuffInfo.IsArray = a_isArray;
							l_anAsstBdl.asset.Add(l_asstBuffInfo);
							return l_index;
						}
						else
						{
							return -1;
						}
					}
					break;
				}
			}
			// Still -1 only when no bundle matched: a new bundle entry is created holding this
			// asset, if a slot is free.
			if(-1 == l_buffIndex)
			{	// AssetBundleNameが未登録の場合
				l_index = getIndexOfEmptyBuffer();
				if(0 <= l_index)
				{	// 空き枠があるのでバッファに登録する
					listMng_anAsstBdl l_anAsstBdl = new listMng_anAsstBdl();
					listMng_anAsstBdl.listMng_anAsst l_asstBuffInfo = new listMng_anAsstBdl.listMng_anAsst();
					l_asstBuffInfo.name = a_assetName;
					l_asstBuffInfo.buffIndex = l_index;
					l_asstBuffInfo.IsArray = a_isArray;
					l_anAsstBdl.name = a_assetBundleName;
					l_anAsstBdl.asset.Add(l_asstBuffInfo);
					_listDt.Add(l_anAsstBdl);
					l_buffIndex = l_index;
				}
			}

			return l_buffIndex;
		}
		
		/// <summary>
		/// アセットバンドで指定したアセットをバッファから解放する
		/// </summary>
		/// <param name="a_assetBundleName"></param>
		/// <param name="a_assetName">Name of the a_asset.</param>
		public static void deleteAnElement(string a_assetBundleName, string a_assetName)
		{
			foreach(listMng_anAsstBdl l_anAsstBdl in _listDt)
			{
				if(l_anAsstBdl.name == a_assetBundleName)
				{
					foreach(listMng_anAsstBdl.listMng_anAsst l_anAsst in l_anAsstBdl.asset)
					{
						if(l_anAsst.name == a_assetName)
						{
							l_anAsstBdl.asset.Remove(l_anAsst);
							break;
						}
					}

					// An emptied bundle entry is removed, so its name counts as unregistered
					// afterwards.
					if(0 == l_anAsstBdl.asset.Count)
					{
						_listDt.Remove(l_anAsstBdl);
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// アセットとバッファの関係を削除する
		/// </summary>
		public static void deleteAllElement()
		{
			_listDt.Clear();
		}
		
		/// <summary>
		/// Slots that are loaded or loading are skipped. Example: with size 3 and slots loaded,
		/// object_not_found, none, slot 1 is cleaned, its entries are dropped, and 1 is returned.
		/// </summary>
		private static int getIndexOfEmptyBuffer()
		{
			for(int loop=0; loop<assetBufferSize; loop++)
			{
				if(ABMM_OBJECT_STATUS.none == GetObjectsStatus(loop))
				{
					return loop;
				}
				else if(ABMM_OBJECT_STATUS.object_not_found == GetObjectsStatus(loop))
				{
					CleanObjects(loop);
					// Removes every name entry still pointing at the reclaimed slot, so the old
					// pair no longer resolves to it.
					deleteElementOfBuffIndex(loop);
					return loop;
				}
			}
			
			return -1;
		}

		/// <summary>
		/// 指定したバッファIndexを参照しているアセット情報を削除する
		/// </summary>
		private static void deleteElementOfBuffIndex(int a_buffIndex)
		{
			foreach(listMng_anAsstBdl l_anAsstBdl in _listDt)
			{
				l_anAsstBdl.asset.RemoveAll(l_anAsst => l_anAsst.buffIndex == a_buffIndex);
			}
		}
	}
}

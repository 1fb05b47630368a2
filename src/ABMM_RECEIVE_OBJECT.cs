using UnityEngine;

/// <summary>
/// 受信オブジェクトクラス
/// </summary>
public class ABMM_RECEIVE_OBJECT {

	private Object obj;					// 単一オブジェクトのデータ領域
	private Object[] objs;				// 複数オブジェクトのデータ領域
	private ABMM_OBJECT_STATUS status;	// 受信ステータス

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public ABMM_RECEIVE_OBJECT()
	{
		clean();
	}
	
	/// <summary>
	/// クリーンアップ処理の部分
	/// </summary>
	public void clean()
	{
		clean_obj();
		clean_objs();
		status = ABMM_OBJECT_STATUS.none;
	}

	/// <summary>
	/// オブジェクト クリーンアップ
	/// </summary>
	public void clean_obj()
	{
		obj = null;
	}
	
	/// <summary>
	/// オブジェクトリスト クリーンアップ
	/// </summary>
	public void clean_objs()
	{
		objs = null;
	}

	/// <summary>
	/// ステータスのクリーンアップ
	/// </summary>
	public void clean_status()
	{
		status = ABMM_OBJECT_STATUS.none;
	}

	public Object get_obj()
	{
		return obj;
	}

	public Object[] get_objs()
	{
		return objs;
	}

	public void set_obj(Object new_obj)
	{
		obj = new_obj;
	}

	public void set_objs(Object[] new_objs)
	{
		objs = new_objs;
	}

	public ABMM_OBJECT_STATUS get_status()
	{
		return status;
	}

	public void set_status(ABMM_OBJECT_STATUS new_status)
	{
		status = new_status;
	}
}

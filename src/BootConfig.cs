/*
 * Holds server directory settings on a component, set in the Unity Inspector.
 */
using UnityEngine;

public class BootConfig : MonoBehaviour
{

	//サーバディレクトリ情報
	[SerializeField]
	public ServerDirInfo		server_dir_info;

}

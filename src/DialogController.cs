/*
 * Keeps a static list of live dialogs. CreateDialog builds each one from the Prefab/Dialog
 * resource under the first Canvas of the first root object in the loaded scene named modules.
 * Every frame, Update removes a dialog in DEATH and then updates the rest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/** ダイアログ作成制御 */
public class DialogController : MonoBehaviour
{
	void Start ()
	{

	}

	void Update ()
	{
		foreach (var d in dialog_list) {
			if (d.GetState () == Dialog.State.DEATH) {
				RemoveDialog (d);
				// Stops after one removal because the list has just changed under the foreach; any
				// other dead dialogs are removed on later frames.
				break;
			}
		}
		foreach (var d in dialog_list) {
			d.Update ();
		}
	}

	static List<Dialog> dialog_list = new List<Dialog> ();

	public static Dialog CreateDialog ()
	{
		var scene = SceneManager.GetSceneByName ("modules");
		var modules_t = scene.GetRootGameObjects () [0].GetComponentInChildren<Canvas> ().transform;
		var go = Instantiate (Resources.Load ("Prefab/Dialog")) as GameObject;
		var d = go.GetComponent<Dialog> ();
		d.init (modules_t);
		dialog_list.Add (d);
		return d;
	}

	public static void RemoveDialog (Dialog dialog)
	{
		if (dialog != null) {
			dialog.Remove ();
			dialog_list.Remove (dialog);
		}
	}
}

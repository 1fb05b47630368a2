/// <summary>
/// The last purchase's receipt, kept on the device until the game server has taken it.
/// finish is false while the report is still owed, so a new file starts finished.
/// </summary>
[System.Serializable]
public class PurchaseSaveData : SaveData_base {
	public string id;
	public int mflag;
	public string receipt;
	public string signature;
	public string buydate;
	public bool finish = true;
}

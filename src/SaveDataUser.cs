// The player's id on the game server, kept on the device (savedata_user.bin).
[System.Serializable]
public class SaveDataUser : SaveData_base {
	public int userId;
}

/// <summary>
/// Server directory settings of the boot object (BootConfig); nothing reads them.
/// </summary>
[System.Serializable]
public class ServerDirInfo {
}

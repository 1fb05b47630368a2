// Stand-in for the device's Android runtime-permission plug-in (PermissionUtility): every permission is
// granted.
public static class PermissionUtility {
	public enum EnumPermission {
		WRITE_EXTERNAL_STORAGE,
	}

	public static bool Check( EnumPermission permission ) {
		return true;
	}
}

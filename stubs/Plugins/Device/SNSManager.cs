// Stand-in for the device's share plug-in (SNSManager): no share app is installed here, so nothing is
// shared.
using UnityEngine;

public static class SNSManager {
	public static bool IsInstalledApp( int target ) {
		return false;
	}

	public static void Share( int target, string text ) {
		Share( target, text, string.Empty, string.Empty );
	}

	public static void Share( int target, string text, string url, string imagePath ) {
		Debug.Log( "SNSManager.Share: no app installed for target " + target );
	}
}

// Stand-in for the Unity engine's Screen, SystemInfo and QualitySettings: a fixed portrait screen, the host's
// system description.
using System.Runtime.InteropServices;

namespace UnityEngine {
	public static class Screen {
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
	}

	public static class SystemInfo {
		public static string deviceModel { get { return RuntimeInformation.ProcessArchitecture + " host"; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
	}

	public static class QualitySettings {
		public static int vSyncCount { get; set; }
	}
}

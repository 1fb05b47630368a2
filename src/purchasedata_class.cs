/// <summary>
/// Static settings for the purchase flow: the key passed to GoogleIAB.init, the Android product ids
/// sent to queryInventory, and a matching list of iOS product ids.
/// </summary>
public class purchasedata_class : UnityEngine.MonoBehaviour
{
	public static string key = 
		"YOUR_GOOGLE_PLAY_LICENSE_KEY";

	public static string[] skus_android =new string[]{
		"kt_jw00000001",
		"kt_jw00000002",
		"kt_jw00000003",
		"kt_jw00000004",
		"kt_jw00000005",
		"kt_jw00000006"
	};

	public static string[] skus_ios =new string[]{
		"ot_item001_i",
		"ot_item002_i",
		"ot_item003_i",
		"ot_item004_i",
		"ot_item005_i",
		"ot_item006_i"
	};
}

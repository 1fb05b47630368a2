/// <summary>
/// Loading state of an asset slot of ABMManager.
/// </summary>
public enum ABMM_OBJECT_STATUS {
	none,
	now_loading,
	loaded,
	object_not_found,
}

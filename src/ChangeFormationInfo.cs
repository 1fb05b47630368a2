/// <summary>
/// Carries one formation change: its kind, the ServentChara, id and slot index before and after,
/// and whether the old and new side each return home.
/// </summary>
public class ChangeFormationInfo
{
	public enum Type
	{
		SWAP,

		CHANGE,

		MAKE_CHANGE,

		NONE,
	}

	public ChangeFormationInfo.Type		type = ChangeFormationInfo.Type.SWAP;

	// 変更前
	public ServentChara		old_sc				= null;
	public int				old_servent_id		= 0;
	public int				old_servent_slot_idx= 0;

	// 変更後
	public ServentChara		new_sc				= null;
	public int				new_servent_id		= 0;
	public int				new_servent_slot_idx= 0;

	public bool				is_return_home_old	= false;
	public bool				is_return_home_new	= false;
}

/// <summary>
/// Battle debug values, set on SceneDefence in the editor. They apply only while use_debug is set
/// and SceneDefence.IsDebug(): the stage to start, and the values of the one enemy and the one
/// worker (kenki) whose index is ctrl_idx.
/// </summary>
[System.Serializable]
public class DebugCtrl {
	[System.Serializable]
	public class Enemy {
		public int ctrl_idx;
		public float ini_hp;
		public float attack;
		public float defence;
		public float speed;
		public float attack_rate;
	}

	[System.Serializable]
	public class Kenki {
		public int ctrl_idx;
		public float ini_hp;
		public float attack;
		public float defence;
		public float speed;
		public float ini_recovery;
		public float temotte_max;
	}

	public bool use_debug = false;
	public int ini_stage_id;
	public int ini_stage_distance;
	public int ini_stage_boss_id;
	public Enemy enemy = new Enemy();
	public Kenki kenki = new Kenki();
}

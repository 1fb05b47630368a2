/// <summary>
/// Values of UsrBattleMap.stage_clear, the number of cleared stages of a map (each map has three).
/// </summary>
public enum BattleStageClear {
	ALL_CLEAR = 3,
}

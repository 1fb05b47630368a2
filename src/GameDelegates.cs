// Callbacks that the scenes hand to their windows, icons and managers.

/// <summary>Shows (finger_id &gt;= 0) or removes (&lt; 0) the tutorial finger of a tutorial page.</summary>
public delegate void dispFinger(int mst_tutorial_id, int finger_id);

/// <summary>Opens or closes the main menu for a tutorial page; false while the menu is still moving.</summary>
public delegate bool mainMenuControl(int mst_tutorial_id, int status);

/// <summary>Result of a PopupWindow: the status of the button pressed.</summary>
public delegate void popupExec(int ExecStatus);

/// <summary>A shop item was bought.</summary>
public delegate void buyItem(int shopId, int itemId, int sellNum, int sellAmount);

/// <summary>A shop item's second button was pressed.</summary>
public delegate void mesItem(int shopId, int itemId, int sellNum, int sellAmount);

/// <summary>A mine was touched: its id and its index.</summary>
public delegate void TouchMine(int id, int idx);

/// <summary>Master loading starts: dispMax is the number of tables to download.</summary>
public delegate void NowLoadingStart(int dispMax);

/// <summary>An episode icon was chosen.</summary>
public delegate void episodeItem(int episodeId, int newFlag);

/// <summary>A stage icon was chosen.</summary>
public delegate void stageItem(int stageId);

/// <summary>A player of the formation was recovered.</summary>
public delegate void FormationRecovery(int player_id);

/// <summary>The ad-movie button was clicked.</summary>
public delegate void AdMovieClickCallback();

/*
 * Tracks which ids occupy four lanes of four slots each, with 0 marking a free slot, and turns a
 * lane and an in-lane order into a screen y. Set fills the first free slot and Del clears the
 * first slot holding the id. Both return the slot index, or -1 for an out-of-range lane, a full
 * lane, or no match.
 */
using UnityEngine;

// レーン管理クラス //
public class LineManager {

    public Vector2[] lines_pos = null;
    public float line_height = 0f;

    /// <summary>
    /// Indexed as [lane, slot].
    /// </summary>
    public int[,] lines = new int[4, 4];

    // 初期化 //
    public void Initialize(Vector2[] i_lines_pos, float i_line_height) {
        lines_pos = i_lines_pos;    // レーンのセンター位置
        line_height = i_line_height;    // レーン一つ分の高さ
    }

    // 飽和状態チェック //
    public bool IsLineSaturation(int line_idx) {
        int count = 0;
        if (line_idx < 0) {
            return true;
        }
        if (line_idx > 4 - 1) {
            return true;
        }
        for (int i = 0; i < 4; i++) {
            if (lines[line_idx, i] > 0) {
                count++;
            }
        }

        return (count >= 4);
    }

    // 登録 //
    public int Set(int line_idx, int id) {
        if (line_idx < 0) {
            return -1;
        }
        if (line_idx > 4 - 1) {
            return -1;
        }
        if (IsLineSaturation(line_idx) == true) {
            return -1;
        }
        for (int i = 0; i < 4; i++) {
            if (lines[line_idx, i] == 0) {
                lines[line_idx, i] = id;
                return i;
            }
        }

        return -1;
    }

    // 削除 //
    public int Del(int line_idx, int id) {
        if (line_idx < 0) {
            return -1;
        }
        if (line_idx > 4 - 1) {
            return -1;
        }
        for (int i = 0; i < 4; i++) {
            if (lines[line_idx, i] == id) {
                lines[line_idx, i] = 0;
                return i;
            }
        }

        return -1;
    }

    // 列内の描画Y位置を算出 //
    public float GetInnerLinePosY(int line_idx, int inner_line_idx, int split_num, int[] order_array) {
        // Example: lane center y 400, height 200, split 5, order value 2 gives 400 - 100 + 50 * 2
        // - 32 = 368.
        return lines_pos[line_idx].y - (line_height / 2f) + ((line_height / (split_num - 1)) * order_array[inner_line_idx]) - 32f;
    }

    // 引数で渡された列に登録されているてもちのIDを返す //
    public int GetLinesNo(int i, int j) {
        return lines[i, j];
    }
}

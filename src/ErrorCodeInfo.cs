/*
 * Answers title, message and button-type lookups by error code from a static table that Load fills
 * from a comma-separated text resource. Each lookup first scans the loaded rows for the code, then
 * for the fallback row "rc-99", then returns a built-in default. Before Load runs, idx is 0, so
 * every lookup returns that default.
 */
using System;
using System.IO;
using UnityEngine;

public struct ErrorMessage2
{
    public string err_code;
    public string title;
    public string text;
    public ErrorMessage2(string i_err_code, string i_title, string i_text)
    {
        this.err_code = i_err_code;
        this.title = i_title;
        this.text = i_text;
    }
}

public class ErrorCodeInfo2
{
    private static ErrorMessage2 undefined;
    /// <summary>
    /// Fixed table of 100 rows and four columns: code, title, message and button type. A resource
    /// with more than 100 data lines throws IndexOutOfRangeException.
    /// </summary>
    private static string[,] Errors;
    private static int idx;

    static ErrorCodeInfo2()
    {
        undefined = new ErrorMessage2("E-9999", "通信エラー", "未定義のエラー");
        Errors = new string[100, 4];
        idx = 0;
        idx = 0;
    }

    public ErrorCodeInfo2()
    {
    }

    public static string GetMessage(string ErrorCode)
    {
        int index = 0;
        while (index < idx)
        {
            if (Errors[index, 0] == ErrorCode)
            {
                return Errors[index, 2];
            }
            index++;
        }
        index = 0;
        while (index < idx)
        {
            if (Errors[index, 0] == "rc-99")
            {
                return Errors[index, 2];
            }
            index++;
        }
        return "通信に失敗しました。通信状態が良い場所でやり直してください。";
    }

    public static int GetButtonType(string ErrorCode)
    {
        int index = 0;
        while (index < idx)
        {
            if (Errors[index, 0] == ErrorCode)
            {
                // Column 3 must be an integer, or int.Parse throws.
                return int.Parse(Errors[index, 3]);
            }
            index++;
        }
        index = 0;
        while (index < idx)
        {
            if (Errors[index, 0] == "rc-99")
            {
                return int.Parse(Errors[index, 3]);
            }
            index++;
        }
        return 2;
    }

    public static void Load(string filename)
    {
        // Reads Param/filename from Resources and discards its first line. Each later line needs
        // at least four comma-separated fields, or indexing throws. A comma inside a title or
        // message shifts the columns. Reloading resets idx and overwrites rows from the top.
        TextAsset resource = Resources.Load("Param/" + filename) as TextAsset;
        StringReader reader = new StringReader(resource.text);
        idx = 0;
        reader.ReadLine();
        while (reader.Peek() > -1)
        {
            string line = reader.ReadLine();
            string[] strArray2 = line.Split(new char[] { ',' });
            Errors[idx, 0] = strArray2[0];
            Errors[idx, 1] = strArray2[1];
            Errors[idx, 2] = strArray2[2];
            Errors[idx, 3] = strArray2[3];
            idx++;
        }
    }

    public static string GetTitle(string ErrorCode)
    {
        int index = 0;
        while (index < idx)
        {
            if (Errors[index, 0] == ErrorCode)
            {
                return Errors[index, 1];
            }
            index++;
        }
        index = 0;
        while (index < idx)
        {
            if (Errors[index, 0] == "rc-99")
            {
                return Errors[index, 1];
            }
            index++;
        }
        return "お知らせ";
    }
}

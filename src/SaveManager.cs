/*
 * Stores one object of SAVEDATATYPE in a file. Save turns the object into XML, packs the XML into
 * a one-entry zip, passes it through Encrypt and writes the result. Load reverses these steps and
 * copies the loaded fields into the existing object. When the file is missing, Load does nothing
 * and the fresh object made in the constructor stays.
 */
using System;
using System.Reflection;

using Ionic.Zip;		// Zip

using System.Xml.Serialization;

using System.IO;

using UnityEngine;

/// <summary>
/// データ保存クラスのベース
/// </summary>
public class SaveData_base
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SaveData_base()
    {
    }

}


/// <summary>
/// データ保存マネージャ
/// </summary>
public class SaveManager<SAVEDATATYPE> where SAVEDATATYPE : class , new()
{


    const string AesIV = @"AES_IV_PLACEHOLDER";
    const string AesKey = @"AES_KEY_PLACEHOLDER";


    public SAVEDATATYPE savedata;
    public string filename;


    /// <summary>
    /// Buffers from the last Load or Save: bufraw holds the file bytes and bufconv0 the zip bytes.
    /// Load also sets bufconv1 to the XML bytes.
    /// </summary>
    public byte[] bufraw;
    public byte[] bufconv0;
    public byte[] bufconv1;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public SaveManager(string fpath, string fname)
    {
        savedata = new SAVEDATATYPE();
        // The path parts are joined as given, so fpath must end with a separator.
        filename = fpath + fname;
    }

    /// <summary>
    /// ロード実行
    /// </summary>
    public void Load()
    {
        Debug.Log("come to Load(). filename=" + filename);

        if (File.Exists(filename))
        {

            bufraw = this.readfile(filename);
            bufconv0 = this.Decrypt(bufraw);
            // Steps run in the reverse order of Save: file bytes, then Decrypt, then unzip, then
            // XML.
            bufconv1 = this.unzip(bufconv0);

            using (MemoryStream ms = new MemoryStream(bufconv1))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SAVEDATATYPE));

                SAVEDATATYPE _t = serializer.Deserialize(ms) as SAVEDATATYPE;

                // 継承されているメンバは、ここで再コピー
                savedata = this.copyFieldsToInheritedClass<SAVEDATATYPE, SAVEDATATYPE>(savedata, _t);
            }

        }
    }

    /// <summary>
    /// 保存の実行
    /// </summary>
    public void Save()
    {

        Debug.Log("come to Save(). filename=" + filename);

        XmlSerializer serializer = new XmlSerializer(typeof(SAVEDATATYPE));

        using (MemoryStream ms = new MemoryStream())
        {

            serializer.Serialize(ms, savedata);
            // Rewound so that dozip reads the XML from its start.
            ms.Seek(0, SeekOrigin.Begin);

            bufconv0 = this.dozip(ms);
            bufraw = this.Encrypt(bufconv0);

            // FileMode.Create replaces any earlier file completely.
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                fs.Write(bufraw, 0, bufraw.Length);
            }
        }

    }

    /// <summary>
    /// 上位フォルダが存在しない場合、フォルダを追加
    /// </summary>
    private void CheckMakeExistsFolder( string file_path_name )
    {
        string dir = string.Empty;
        // Example: "a/b/c.xml" creates "a", then "a/b". The last segment is taken as the file name
        // and skipped.
        string[] folder = file_path_name.Split('/');
        for( int i = 0; i < folder.Length - 1 ; i ++) {
            dir += folder[i];
            if( !Directory.Exists(dir) )
            {
                Directory.CreateDirectory(dir);
            }
            dir += "/";
        }
    }


    /// <summary>
    /// クラスのメンバをコピーバック
    /// </summary>
    public T copyFieldsToInheritedClass<T, K>(T child, K parent)
    {
        Type childType = typeof(T);
        Type parentType = typeof(K);
        FieldInfo[] fields = parentType.GetFields(BindingFlags.Public | BindingFlags.Instance);
        foreach (var field in fields)
        {
            // 子は親の持つフィールドを含めて、すべてのフィールドを持っている
            childType.GetField(field.Name).SetValue(child, field.GetValue(parent));
        }
        return child;
    }



    /// <summary>
    /// ファイルの読み込みを実行
    /// </summary>
    private byte[] readfile(string filename)
    {
        using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
        {
            byte[] bindata = new byte[fs.Length];
            // A single Read call sized to the whole file length.
            fs.Read(bindata, 0, bindata.Length);
            return bindata;
        }
    }

    /// <summary>
    /// 暗号化
    /// </summary>
    private byte[] Encrypt(byte[] src)
    {
        return src;
    }

    /// <summary>
    /// 復号化
    /// </summary>
    private byte[] Decrypt(byte[] src)
    {
        return src;
    }


    /// <summary>
    /// zip解凍	
    ///	http://dotnetzip.codeplex.com/
    ///	C#参考
    /// </summary>
    /// <param name="compData">圧縮データ</param>
    /// <returns>zip解凍されたデータ</returns>
    private byte[] unzip(byte[] compData)
    {
        ZipFile zf = new ZipFile();
        // All entries are extracted one after another into one buffer; Save only ever writes one
        // entry.
        zf = ZipFile.Read(new System.IO.MemoryStream(compData));
        using (System.IO.MemoryStream output = new System.IO.MemoryStream())
        {
            foreach (ZipEntry e in zf)
            {
                e.Extract(output);
            }

            return output.ToArray();
        }
    }
    /// <summary>
    /// 圧縮
    /// </summary>
    private byte[] dozip(System.IO.MemoryStream data)
    {
        ZipFile zf = new ZipFile();
        // The entry name is fixed; unzip does not look at names.
        zf.AddEntry("entryName", data);
        using (System.IO.MemoryStream output = new System.IO.MemoryStream())
        {
            zf.Save(output);
            return output.ToArray();
        }

    }

}

namespace DataBase
{
    using System;

    /// <summary>
    /// System row of the master data (group 1): the app version the server expects.
    /// </summary>
    [Serializable]
    public class MstSystem
    {
        public string version;

        /// <summary>
        /// Compares the server's version with the app's own (Define.version_str), part by part as
        /// numbers; text before the first digit ("version ") is skipped and a missing part counts
        /// as 0. Returns 0 when the app is older (it must update), 1 when it is the server's
        /// version and -1 when it is newer than the server's (both go on).
        /// </summary>
        public int CheckAppVersion()
        {
            char[] digits = "0123456789".ToCharArray();
            string[] app = Define.version_str.Substring(Define.version_str.IndexOfAny(digits)).Split('.');
            string[] server = this.version.Substring(this.version.IndexOfAny(digits)).Split('.');
            for(int i = 0; i < app.Length || i < server.Length; i++)
            {
                int a = (i < app.Length) ? int.Parse(app[i]) : 0;
                int s = (i < server.Length) ? int.Parse(server[i]) : 0;
                if(a != s)
                {
                    return (a < s) ? 0 : -1;
                }
            }
            return 1;
        }
    }

    /// <summary>
    /// Version of one master table group; a changed version makes Parameter fetch the group again.
    /// </summary>
    [Serializable]
    public class MstVersion
    {
        public int table_group_id;
        public int version;
    }
}

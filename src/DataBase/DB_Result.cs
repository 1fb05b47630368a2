namespace DataBase
{
    using System;

    /// <summary>
    /// Head of every server reply: the JSON fills these fields and each reply class derives from
    /// this one. rc 0 means the call succeeded.
    /// </summary>
    [Serializable]
    public class DB_Result
    {
        public int rc;
        public string err;
        public string err_p;
        public int uid;

        public bool IsError
        {
            get { return this.rc != 0; }
        }
    }
}

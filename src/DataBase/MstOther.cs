namespace DataBase
{
    using System;

    // Tables of the master data that the app receives but never reads.

    [Serializable]
    public class MstItem
    {
    }

    [Serializable]
    public class MstGrowth
    {
    }

    [Serializable]
    public class MstLevel
    {
    }

    [Serializable]
    public class MstGameMode
    {
    }

    [Serializable]
    public class MstStage
    {
    }

    [Serializable]
    public class MstHelp
    {
    }

    [Serializable]
    public class MstNotice
    {
    }

    [Serializable]
    public class MstEvent
    {
    }
}

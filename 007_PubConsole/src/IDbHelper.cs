namespace PubConsole
{
    using System.Collections.Generic;

    /// <summary>
    /// Internal contract for loading and saving parameters as string-to-string dictionaries. B_
    /// methods load from local or server databases given two name lists; S_ methods load from a
    /// local file or the server database, the file loader taking a dictionary and the server saver
    /// taking t_sys_system rows rather than a dictionary.
    /// </summary>
    internal interface IDbHelper
    {
        Dictionary<string, string> B_LoadParamFromLocalDb(List<string> posParamList, List<string> commParamList);
        Dictionary<string, string> B_LoadParamFromServerDb(List<string> posParamList, List<string> commParamList);
        bool B_SaveParamToLocalDb(Dictionary<string, string> paramData);
        bool B_SaveParamToServerDb(Dictionary<string, string> paramData);
        Dictionary<string, string> S_LoadParamFromLocalFile(Dictionary<string, string> posParamList);
        Dictionary<string, string> S_LoadParamFromServerDb(List<string> posParamList);
        bool S_SaveParamToLocalFlie(Dictionary<string, string> paramData);
        bool S_SaveParamToServerDb(List<t_sys_system> paramData);
    }
}

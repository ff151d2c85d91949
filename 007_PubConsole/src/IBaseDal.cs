using System.Data;

namespace PubConsole
{
    /// <summary>
    /// Data-access counterpart to IBaseBll: writes return int instead of bool, and insert, update
    /// and delete SQL text is exposed alongside SqlClient parameters built from an entity or from a
    /// DataRow.
    /// </summary>
    public interface IBaseDal
    {
        bool Exists(IEntity entity);
        DataTable Select(ListParams listParms);
        int Insert(IEntity entity);
        int Update(IEntity entity);
        int Delete(IEntity entity);
        string GetInsertSql();
        string GetUpdateSql();
        string GetDeleteSql();
        System.Data.SqlClient.SqlParameter[] GetModelParamete(IEntity entity);
        System.Data.SqlClient.SqlParameter[] GetRowParamete(DataRow row);
        
    }
}

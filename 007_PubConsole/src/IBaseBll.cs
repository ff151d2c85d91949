using System.Data;

namespace PubConsole
{
    /// <summary>
    /// Business-layer contract over IEntity objects; writes report success as bool, queries return
    /// a DataTable, and rows map back to entities.
    /// </summary>
    public interface IBaseBll
    {
        bool Exists(IEntity entity);
        DataTable Select(ListParams listParms);
        bool Insert(IEntity entity);
        bool Update(IEntity entity);
        bool Delete(IEntity entity);
        IEntity DataRowToIEntity(DataRow row);
        
    }
}

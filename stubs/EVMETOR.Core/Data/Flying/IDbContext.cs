// Stand-in for EVMETOR.Core.Data.Flying.IDbContext / ISession (outside library): queries mapped to
// objects (through Dapper) and a session holding one transaction.
using System;
using System.Collections.Generic;
using System.Data;

namespace EVMETOR.Core.Data.Flying
{
    public interface IDbContext : IDisposable
    {
        ISession Session { get; }
        IEnumerable<dynamic> SqlQuery(string sql);
        IEnumerable<dynamic> SqlQuery(string sql, object parameters);
        IEnumerable<dynamic> SqlQuery(string sql, object parameters, CommandType commandType);
        IEnumerable<dynamic> SqlQuery(string sql, CommandType commandType = CommandType.Text, params FakeParameter[] fakeParams);
        IEnumerable<T> SqlQuery<T>(string sql);
        IEnumerable<T> SqlQuery<T>(string sql, object parameters);
        IEnumerable<T> SqlQuery<T>(string sql, object parameters, CommandType commandType);
        IEnumerable<T> SqlQuery<T>(string sql, CommandType commandType = CommandType.Text, params FakeParameter[] fakeParams);
    }

    public interface ISession
    {
        bool IsInTransaction { get; }
        void BeginTransaction(IsolationLevel level = IsolationLevel.ReadCommitted);
        void CommitTransaction();
        void RollbackTransaction();
        int ExecuteNonQuery(string sql, CommandType commandType, params FakeParameter[] parameters);
    }
}

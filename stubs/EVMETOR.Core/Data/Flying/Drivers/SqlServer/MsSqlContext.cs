// Stand-in for EVMETOR.Core.Data.Flying.Drivers.SqlServer.MsSqlContext (outside library): IDbContext
// over System.Data.SqlClient and Dapper. Outside a transaction each call opens its own connection;
// inside one (Session.BeginTransaction) every call runs on the transaction's connection.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace EVMETOR.Core.Data.Flying.Drivers.SqlServer
{
    public class MsSqlContext : IDbContext, ISession
    {
        private readonly string _connectionString;
        private SqlConnection _connection;
        private SqlTransaction _transaction;

        public MsSqlContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        public ISession Session { get { return this; } }

        public bool IsInTransaction { get { return _transaction != null; } }

        public void BeginTransaction(IsolationLevel level = IsolationLevel.ReadCommitted)
        {
            if (_transaction != null) return;
            _connection = new SqlConnection(_connectionString);
            _connection.Open();
            _transaction = _connection.BeginTransaction(level);
        }

        public void CommitTransaction()
        {
            if (_transaction == null) return;
            try { _transaction.Commit(); }
            finally { EndTransaction(); }
        }

        public void RollbackTransaction()
        {
            if (_transaction == null) return;
            try
            {
                if (_transaction.Connection != null) _transaction.Rollback();
            }
            finally { EndTransaction(); }
        }

        private void EndTransaction()
        {
            _transaction.Dispose();
            _transaction = null;
            _connection.Dispose();
            _connection = null;
        }

        public int ExecuteNonQuery(string sql, CommandType commandType, params FakeParameter[] parameters)
        {
            return Run(conn => conn.Execute(sql, new FakeParameterBag(parameters), _transaction, null, commandType));
        }

        public IEnumerable<dynamic> SqlQuery(string sql) { return SqlQuery<dynamic>(sql); }
        public IEnumerable<dynamic> SqlQuery(string sql, object parameters) { return SqlQuery<dynamic>(sql, parameters); }
        public IEnumerable<dynamic> SqlQuery(string sql, object parameters, CommandType commandType) { return SqlQuery<dynamic>(sql, parameters, commandType); }
        public IEnumerable<dynamic> SqlQuery(string sql, CommandType commandType = CommandType.Text, params FakeParameter[] fakeParams) { return SqlQuery<dynamic>(sql, commandType, fakeParams); }

        public IEnumerable<T> SqlQuery<T>(string sql) { return SqlQuery<T>(sql, null, CommandType.Text); }
        public IEnumerable<T> SqlQuery<T>(string sql, object parameters) { return SqlQuery<T>(sql, parameters, CommandType.Text); }

        public IEnumerable<T> SqlQuery<T>(string sql, object parameters, CommandType commandType)
        {
            return Run(conn => conn.Query<T>(sql, parameters, _transaction, true, null, commandType).ToList());
        }

        public IEnumerable<T> SqlQuery<T>(string sql, CommandType commandType = CommandType.Text, params FakeParameter[] fakeParams)
        {
            return Run(conn => conn.Query<T>(sql, new FakeParameterBag(fakeParams), _transaction, true, null, commandType).ToList());
        }

        private TResult Run<TResult>(Func<SqlConnection, TResult> action)
        {
            if (_transaction != null) return action(_connection);
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                return action(conn);
            }
        }

        public void Dispose()
        {
            RollbackTransaction();
        }

        /// <summary>Hands FakeParameters to Dapper as ready SqlParameters.</summary>
        private class FakeParameterBag : SqlMapper.IDynamicParameters
        {
            private readonly FakeParameter[] _parameters;

            public FakeParameterBag(FakeParameter[] parameters)
            {
                _parameters = parameters ?? new FakeParameter[0];
            }

            public void AddParameters(IDbCommand command, SqlMapper.Identity identity)
            {
                foreach (var p in _parameters.Where(p => p != null))
                    command.Parameters.Add(p.ToDbParameter());
            }
        }
    }
}

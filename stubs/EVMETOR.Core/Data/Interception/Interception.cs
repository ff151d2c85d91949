// Stand-in for EVMETOR.Core.Data.Interception (outside library): command interceptors that
// MsSqlHelper calls (through DbCommandRunner) around each command it runs.
using System.Collections.Generic;
using System.Data;

namespace EVMETOR.Core.Data.Interception
{
    public class DbCommandInterceptionContext<TResult>
    {
        public TResult Result { get; set; }
        public System.Exception Exception { get; set; }
    }

    public interface IDbCommandInterceptor
    {
        void DataAdapterExecuting(IDbCommand command, DbCommandInterceptionContext<object> interceptionContext);
        void DataAdapterExecuted(IDbCommand command, DbCommandInterceptionContext<object> interceptionContext);
        void NonQueryExecuting(IDbCommand command, DbCommandInterceptionContext<int> interceptionContext);
        void NonQueryExecuted(IDbCommand command, DbCommandInterceptionContext<int> interceptionContext);
        void ReaderExecuting(IDbCommand command, DbCommandInterceptionContext<IDataReader> interceptionContext);
        void ReaderExecuted(IDbCommand command, DbCommandInterceptionContext<IDataReader> interceptionContext);
        void ScalarExecuting(IDbCommand command, DbCommandInterceptionContext<object> interceptionContext);
        void ScalarExecuted(IDbCommand command, DbCommandInterceptionContext<object> interceptionContext);
    }

    public static class GlobalDbInterception
    {
        private static readonly List<IDbCommandInterceptor> _interceptors = new List<IDbCommandInterceptor>();

        public static IList<IDbCommandInterceptor> Interceptors { get { lock (_interceptors) return _interceptors.ToArray(); } }

        public static void Add(IDbCommandInterceptor interceptor)
        {
            lock (_interceptors) _interceptors.Add(interceptor);
        }
    }
}

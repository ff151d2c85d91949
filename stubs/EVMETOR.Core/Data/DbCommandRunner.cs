// Part of the EVMETOR.Core stand-in: runs a command through the registered interceptors.
using System.Data;
using EVMETOR.Core.Data.Interception;

namespace EVMETOR.Core.Data
{
    internal static class DbCommandRunner
    {
        public static int NonQuery(IDbCommand cmd)
        {
            var ctx = new DbCommandInterceptionContext<int>();
            foreach (var i in GlobalDbInterception.Interceptors) i.NonQueryExecuting(cmd, ctx);
            ctx.Result = cmd.ExecuteNonQuery();
            foreach (var i in GlobalDbInterception.Interceptors) i.NonQueryExecuted(cmd, ctx);
            return ctx.Result;
        }

        public static object Scalar(IDbCommand cmd)
        {
            var ctx = new DbCommandInterceptionContext<object>();
            foreach (var i in GlobalDbInterception.Interceptors) i.ScalarExecuting(cmd, ctx);
            ctx.Result = cmd.ExecuteScalar();
            foreach (var i in GlobalDbInterception.Interceptors) i.ScalarExecuted(cmd, ctx);
            return ctx.Result;
        }

        public static IDataReader Reader(IDbCommand cmd)
        {
            var ctx = new DbCommandInterceptionContext<IDataReader>();
            foreach (var i in GlobalDbInterception.Interceptors) i.ReaderExecuting(cmd, ctx);
            ctx.Result = cmd.ExecuteReader();
            foreach (var i in GlobalDbInterception.Interceptors) i.ReaderExecuted(cmd, ctx);
            return ctx.Result;
        }
    }
}

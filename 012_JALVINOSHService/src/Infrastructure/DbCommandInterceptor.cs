/*
 * Implements the EVMETOR command interceptor with every hook left empty. When it is registered,
 * commands, their results and the interception contexts all pass through unchanged.
 */
using System.Data;
using EVMETOR.Core.Data.Interception;

namespace JALVINO.SH.Service.Infrastructure {
    /// <summary>
    /// Each hook pair follows the same pattern: an Executing method and an Executed method that
    /// share one context type. That type is the result type of that kind of command.
    /// </summary>
    public class DbCommandInterceptor : IDbCommandInterceptor {
        /// <summary>
        /// Data adapter hooks use an object-typed context.
        /// </summary>
        public void DataAdapterExecuted(System.Data.IDbCommand command, EVMETOR.Core.Data.Interception.DbCommandInterceptionContext<object> interceptionContext) {
        }

        public void DataAdapterExecuting(System.Data.IDbCommand command, EVMETOR.Core.Data.Interception.DbCommandInterceptionContext<object> interceptionContext) {
        }

        /// <summary>
        /// Non-query hooks use an int-typed context, which matches a non-query's int result.
        /// </summary>
        public void NonQueryExecuted(System.Data.IDbCommand command, EVMETOR.Core.Data.Interception.DbCommandInterceptionContext<int> interceptionContext) {
        }

        public void NonQueryExecuting(System.Data.IDbCommand command, EVMETOR.Core.Data.Interception.DbCommandInterceptionContext<int> interceptionContext) {
        }

        /// <summary>
        /// Reader hooks use a context typed as IDataReader.
        /// </summary>
        public void ReaderExecuted(System.Data.IDbCommand command, EVMETOR.Core.Data.Interception.DbCommandInterceptionContext<System.Data.IDataReader> interceptionContext) {
        }

        public void ReaderExecuting(System.Data.IDbCommand command, EVMETOR.Core.Data.Interception.DbCommandInterceptionContext<System.Data.IDataReader> interceptionContext) {
        }

        /// <summary>
        /// Scalar hooks use an object-typed context, which matches a scalar's untyped result.
        /// </summary>
        public void ScalarExecuted(System.Data.IDbCommand command, EVMETOR.Core.Data.Interception.DbCommandInterceptionContext<object> interceptionContext) {
        }

        public void ScalarExecuting(System.Data.IDbCommand command, EVMETOR.Core.Data.Interception.DbCommandInterceptionContext<object> interceptionContext) {
        }
    }
}

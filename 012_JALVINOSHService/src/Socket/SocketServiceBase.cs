/*
 * Gives socket services their data access. The constructor resolves a database helper and a
 * database context from the engine's container, and QuoteName bracket-quotes identifiers for SQL
 * text.
 */
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.Socket;
using System;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;

namespace JALVINO.SH.Service.Socket
{
    public abstract class SocketServiceBase
    {
        protected IDatabaseHelper _dbHelper;
        protected IDbContext _dbContext;

        protected SocketServiceBase()
        {
            _dbHelper = EVMETOREngine.Instance.Container.Get<IDatabaseHelper>();
            _dbContext = EVMETOREngine.Instance.Container.Get<IDbContext>();
        }

        protected static string QuoteName(string name)
        {
            // Closing brackets are doubled and null becomes empty: "a]b" gives "[a]]b]", and null
            // gives "[]".
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }
    }
}

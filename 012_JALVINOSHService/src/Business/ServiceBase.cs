/*
 * Base for data services: each instance resolves its database context and helper from the engine
 * container when constructed.
 */
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;

namespace JALVINO.SH.Service.Business {
	public abstract class ServiceBase {
		protected IDbContext _dbContext;
		protected IDatabaseHelper _dbHelper;

		protected ServiceBase() {
			this._dbContext = EVMETOREngine.Instance.Container.Get<IDbContext>();
			this._dbHelper = EVMETOREngine.Instance.Container.Get<IDatabaseHelper>();
		}
	}
}

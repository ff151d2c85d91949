/*
 * Reads and writes the data transfer journal table; a query returns only the newest 1000 entries,
 * and each save stores one entry.
 */
using EVMETOR.Core;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace JALVINO.SH.Service.Business {
	public class TransJournalService : ServiceBase {
		public List<DataTransLogDTO> QueryTransJournal() {
			return base._dbContext.SqlQuery<DataTransLogDTO>(@"SELECT TOP 1000  Id , Dir , DisplayName , TableName , [RowCount] , ElapsedTime , Success , Error , StackTrace , TransTime FROM sys_DataTransferJournal ORDER BY TransTime DESC", CommandType.Text).ToList();
		}

		/// <summary>
		/// Long texts are cut to 100, 2000 and 4000 characters before the insert, and this changes
		/// the caller's object. For example, a 2500-character Error is saved as its first 2000
		/// characters. Null or empty values pass through unchanged.
		/// </summary>
		public void SaveJournal(DataTransLogDTO dataTransLog) {
			if (!string.IsNullOrEmpty(dataTransLog.DisplayName) && dataTransLog.DisplayName.Length > 100) {
				dataTransLog.DisplayName = dataTransLog.DisplayName.Substring(0, 100);
			}
			if (!string.IsNullOrEmpty(dataTransLog.Error) && dataTransLog.Error.Length > 2000) {
				dataTransLog.Error = dataTransLog.Error.Substring(0, 2000);
			}
			if (!string.IsNullOrEmpty(dataTransLog.StackTrace) && dataTransLog.StackTrace.Length > 4000) {
				dataTransLog.StackTrace = dataTransLog.StackTrace.Substring(0, 4000);
			}

			_dbContext.SqlQuery("INSERT INTO dbo.sys_DataTransferJournal ( Dir, DisplayName, TableName, [RowCount], ElapsedTime, Success, Error, StackTrace, TransTime ) VALUES  ( @Dir, @DisplayName, @TableName, @RowCount, @ElapsedTime, @Success, @Error, @StackTrace, @TransTime )", dataTransLog, CommandType.Text);
		}
	}
}

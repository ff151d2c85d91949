/*
 * Declares the contract for writing operator and data transfer logs to the database
 * asynchronously, without holding up the caller.
 */
using JALVINO.SH.Service;
using JALVINO.SH.Service.Entities;

namespace JALVINO.SH.Service {

    /// <summary>
    /// Every method takes a params array, so one call can carry several entries.
    /// </summary>
    public interface IDbLoggerUtil {

        /// <summary>
        /// 异步写日志
        /// </summary>
        /// <param name="logs"></param>
        void AddOperatorLogAsync(params t_sys_operator_log[] logs);

        /// <summary>
        /// 异步写数据库
        /// </summary>
        /// <param name="logs"></param>
        void SaveOperatorLogAsync(params t_sys_operator_log[] logs);

        /// <summary>
        /// 保存数据传输日志
        /// </summary>
        /// <param name="dataTransLog"></param>
        void SaveTransLogAsync(params EVMETOR.SH.Trans.Contracts.DTO.DataTransLogDTO[] dataTransLog);
    }
}

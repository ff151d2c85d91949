/*
 * Base for services whose Invoke ensures a DBAccess exists, logs a banner with the runtime type
 * name, delegates to the overridable InnerInvoke, turns any exception into a result carrying its
 * message, and then writes the log and disposes the business object. BeginInvoke runs Invoke on a
 * thread-pool task and discards the result. The prepare, complete and JSON hooks use a subscribed
 * event handler when there is one, otherwise a virtual default or UJson.
 */
using System;
using System.Threading.Tasks;

using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Util;
using JALVINO.Mall.Service.Business;

namespace JALVINO.Mall.Service.Service
{
    public abstract class MServiceBase
    {
        #region Fields
        /// <summary>
        /// 日志对象
        /// </summary>
        protected ULog _log;

        /// <summary>
        /// 用来处理业务，如：数据库操作
        /// </summary>
        protected DBAccess _business;
        #endregion

        #region Events and Delegates
        /// <summary>
        /// 当 Invoke 参数已处理完时触发
        /// </summary>
        public event Func<object, object> InvokePrepared;
        /// <summary>
        /// 当 Invoke 所有业务处理已完成时触发
        /// </summary>
        public event Func<object, bool> InvokeCompleted;
        /// <summary>
        /// 将.net对象序列化为json系列化字符串-用以替换默认序列化方法
        /// </summary>
        public event Func<object, string> SerializeObjectCompleted;
        /// <summary>
        /// 将json字符串反序列化为.net对象-用以替换默认反系列化方法
        /// </summary>
        public event Func<string, Type, object> DeserializeObjectCompleted;
        #endregion
       
        #region Constructors
        public MServiceBase()
        {
            _log = new ULog();
            // CreateObject is virtual and called from the base constructor, so a derived override
            // runs before the derived constructor body; _log is already set by then.
            CreateObject();
        }
        #endregion

        #region Properties
        public virtual string UrlAddress
        {
            get { return string.Empty; }
        }
        public bool IsDBInit
        {
            // True only when the DBServer setting is non-empty.
            get { return !string.IsNullOrEmpty(MSConfig.Settings["DBServer"]); }
        }
        #endregion

        #region Methods
        protected virtual void CreateObject()
        {
        }
        public virtual void CreateLog(string directoryName, string fileName)
        {
        }
        /// <summary>
        /// 并发请求，只需要返回值时才调用
        /// </summary>
        public MInvokeResult Invoke(object argument)
        {
            // Created lazily only when nothing, such as a CreateObject override, has assigned it.
            if (_business == null)
            {
                _business = new DBAccess();
            }

            _log.AppendDTLine("=========={0}==========", this.GetType().Name);
            try
            {
                // The default InnerInvoke returns null, so a class that does not override it gets
                // null from Invoke.
                return InnerInvoke(argument);
            }
            catch (Exception ex)
            {
                _log.AppendDTLine(ex.Message);
                _log.Error(ex);
                // Only Message is filled in on the failure result.
                return new MInvokeResult() { Message = ex.Message };
            }
            finally
            {
                // Runs on success and failure alike, closing the banner, flushing the log and
                // disposing the business object.
                _log.AppendDTLine("==========END=========={0}", Environment.NewLine);
                _log.Write();
                _business.Dispose();
            }
        }
        /// <summary>
        /// 并发请求，不需要返回值时调用
        /// </summary>
        public void BeginInvoke(object argument)
        {
            // Exceptions are already caught inside Invoke; the returned result is dropped.
            Task.Factory.StartNew(() =>
            {
                this.Invoke(argument);
            });
        }
        protected virtual MInvokeResult InnerInvoke(object argument)
        {
            return null;
        }
        protected virtual object OnInvokePrepared(object argument)
        {
            if (InvokePrepared != null)
            {
                // With several handlers subscribed, the multicast call returns the last handler's
                // value.
                return InvokePrepared(argument);
            }
            return this.PrepareWorking(argument);
        }
        protected virtual bool OnInvokeCompleted(object argument)
        {
            if (InvokeCompleted != null)
            {
                return InvokeCompleted(argument);
            }
            return this.CompleteWorking(argument);
        }
        protected virtual object PrepareWorking(object argument)
        {
            return null;
        }
        protected virtual bool CompleteWorking(object argument)
        {
            return true;
        }
        protected virtual string OnSerializeObjectCompleted(object value)
        {
            if (SerializeObjectCompleted != null)
            {
                return SerializeObjectCompleted(value);
            }
            return UJson.SerializeObject(value);
        }
        protected virtual T OnDeserializeObjectCompleted<T>(string value)
        {
            if(DeserializeObjectCompleted != null)
            {
                object result = DeserializeObjectCompleted(value, typeof(T));
                // A handler returning null for a value-type T, or an object of another type, makes
                // this cast throw.
                return (T)result;
            }
            return UJson.DeserializeObject<T>(value);
        }
        #endregion
    }
}

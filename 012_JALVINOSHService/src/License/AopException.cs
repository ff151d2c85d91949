/*
 * An exception that can carry a separate error code and error text next to the usual exception
 * message.
 */
using System;

namespace JALVINO.SH.Service.License
{
    public class AopException : Exception
    {
        private string errorCode;
        private string errorMsg;

        public AopException()
        {
        }

        public AopException(string message) : base(message)
        {
        }

        protected AopException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public AopException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Builds Message by joining the code and the text with a colon, so "40004" and "Fail" give
        /// "40004:Fail". Only this constructor sets ErrorCode and ErrorMsg; the others leave both
        /// null.
        /// </summary>
        public AopException(string errorCode, string errorMsg) : base(errorCode + ":" + errorMsg)
        {
            this.errorCode = errorCode;
            this.errorMsg = errorMsg;
        }

        public string ErrorCode
        {
            get { return errorCode; }
        }

        public string ErrorMsg
        {
            get { return errorMsg; }
        }
    }
}

using System;

namespace Bralezo.UpdateHelper.WinForm.Model
{
    /// <summary>
    /// 执行返回状态
    /// </summary>
    public class ReturnStatus
    {
        /// <summary>
        /// 执行返回状态
        /// </summary>
        public ReturnStatus()
        {
            // A new result starts as OK, so a caller has to set a failing status itself.
            Status = Bralezo.UpdateHelper.WinForm.Enum.ReturnStatus.OK;
        }

        /// <summary>
        /// 执行返回状态
        /// </summary>
        /// <param name="returnStatus"></param>
        public ReturnStatus(Bralezo.UpdateHelper.WinForm.Enum.ReturnStatus returnStatus)
        {
            Status = returnStatus;
        }

        /// <summary>
        /// 执行返回状态
        /// </summary>
        /// <param name="returnStatus"></param>
        /// <param name="message"></param>
        public ReturnStatus(Bralezo.UpdateHelper.WinForm.Enum.ReturnStatus returnStatus, string message)
        {
            Status = returnStatus;
            Message = message;
        }

        /// <summary>
        /// 执行返回状态
        /// </summary>
        /// <param name="returnStatus"></param>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public ReturnStatus(Bralezo.UpdateHelper.WinForm.Enum.ReturnStatus returnStatus, string message, Exception exception)
        {
            // Code is set by none of the constructors and stays empty until a caller assigns it;
            // Message defaults to empty and Exception to null.
            this.Status = returnStatus;
            this.Message = message;
            this.Exception = exception;
        }

        /// <summary>
        /// 状态
        /// </summary>
        public Bralezo.UpdateHelper.WinForm.Enum.ReturnStatus Status;

        /// <summary>
        /// 消息
        /// </summary>
        public string Message = string.Empty;

        /// <summary>
        /// 异常
        /// </summary>
        public Exception Exception = null;

        /// <summary>
        /// 代码
        /// </summary>
        public string Code = string.Empty;
    }
}

using System;

namespace Bralezo.UpdateHelper.WinForm.Enum
{
    /// <summary>
    /// 执行状态
    /// </summary>
    public enum ReturnStatus
    {
        /// <summary>
        /// 成功
        /// </summary>
        OK,

        /// <summary>
        /// 取消
        /// </summary>
        CANCEL,

        /// <summary>
        /// 失败
        /// </summary>
        FAILED,

        /// <summary>
        /// 异常
        /// </summary>
        EXCEPTION
    }
}

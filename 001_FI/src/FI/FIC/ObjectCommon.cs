/*
 * Extension and helper methods for Zenlanix.FIException error codes. One digs the code out of an
 * exception chain, and the other maps certain database codes to two fixed FIError exceptions.
 */
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects.BaseObject;
using System;

namespace FI.FIC
{
    public static class ObjectCommon
    {
        /// <summary>
        /// 获取错误码
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static uint GetExceptionCode(this Exception ex)
        {
            // Walks the InnerException chain from the outermost exception and returns the
            // ErrorCode of the first FIException found, or 0 when the chain has none.
            var e = ex;
            while (e != null)
            {
                if (e is Zenlanix.FIException)
                {
                    return (e as Zenlanix.FIException).ErrorCode;
                }
                e = e.InnerException;
            }
            return 0;
        }
        /// <summary>
        /// 数据库底层错误判断
        /// </summary>
        /// <param name="code"></param>
        /// <param name="e"></param>
        public static void DataBaseExceptionAnalyse(uint code, Exception e)
        {
            // Codes 0x10001 and 0x6502F000 are handled first. Any other code from 0x10000 to
            // 0x10FFF throws 0x6502F001; for example, 0x10005 masks to 0x10000. All remaining
            // codes return without throwing.
            if (code == 0x10001 || code == 0x6502F000u)
            {
                throw FIError.Exception(0x6502F000u);
            }
            //存储过程类错误
            if ((code & 0xFFFFF000) == 0x10000)
            {
                throw FIError.Exception(0x6502F001u);
            }
        }
    }
}

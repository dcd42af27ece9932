using Zenlanix;
using System;
using System.Reflection;
using FI.FIC.Contracts.DataObjects.BaseObject;
namespace FI.FIC.Models
{
    /// <summary>
    /// Maps internal error codes to the exceptions that are shown to users.
    /// </summary>
    public class ErrorManager : ManagerBase
    {
        /// <param name="code">异常的错误码</param>
        /// <param name="DefCode">给定默认的错误码</param>
        public static Exception AnalyzeException(uint code, uint DefCode, Exception e)
        {
            // Listed codes are passed through with their own code and the original message. Any
            // other code falls back to DefCode.
            switch (code)
            {
                // Add a code here to keep its specific meaning instead of the generic fallback.
                case 1694629888u:
                case 1694642177u:
                case 1694654737u:
                case 1694654738u:
                case 1694654739u:
                case 1694654785u:
                case 1694654786u:
                case 1694654787u:
                case 1694654788u:
                case 1694654805u:
                case 1694654806u:
                case 1694654807u:
                case 1694654817u:
                case 1694654818u:
                case 1694654819u:
                case 1694654824u:
                case 1694654825u:
                case 1694654832u:
                case 1694654833u:
                case 1694654834u:
                case 1694654855u:
                case 1694655237u:
                case 1694655242u:
                case 1694658562u:
                case 1694658569u:
                case 1694658570u:
                case 1694658571u:
                case 1694658590u:
                case 1694658670u:
                case 1694658671u:
                case 1694658673u:
                case 1694658674u:
                case 1694658682u:
                case 1694658683u:
                case 1694658684u:
                case 1694658685u:
                case 1694658686u:
                case 1694658687u:
                case 1694658688u:
                case 1694658689u:
                case 1694658698u:
                case 1694658699u:
                case 1694658700u:
                case 1694658701u:
                case 1694658702u:
                case 1694658703u:
                case 1694658704u:
                case 1694658705u:
                case 1694658706u:
                case 1694658707u:
                case 1694658708u:
                case 1694658709u:
                case 1694658710u:
                case 1694658711u:
                case 1694658712u:
                case 1694658713u:
                case 1694658714u:
                case 1694658715u:
                case 1694658716u:
                case 1694658717u:
                case 1694658719u:
                case 1694658721u:
                case 1694658722u:
                case 1694658723u:
                case 1694658724u:
                case 1694658725u:
                case 1694658726u:
                case 1694658727u:
                case 1694658728u:
                case 1694658752u:
                case 1694658753u:
                case 1694658760u:
                case 1694658761u:
                case 1694658763u:
                case 1694658764u:
                case 1696595948u:
                case 1696595955u:
                case 1696595974u:
                case 1696595975u:
                case 1696595976u:
                case (uint)FICErrorCode.Fic_Error_DataProvider_ConnectorError:
                case 1696595987u:
                case 1696595988u:
                case 1696595989u:
                case 1696595990u:
                case 1696595991u:
                case 1696595992u:
                case 1696595993u:
                case 1696596000u:
                case 1696596001u:
                case 1696596002u:
                case 1696596003u:
                case 1696596004u:
                case 1696596005u:
                case 1696596006u:
                case 1696596007u:
                case 1696596008u:
                case 1696596009u:
                case 1696596016u:
                case 1696596017u:
                case 1696596018u:
                    return FIError.Exception(code, e.Message, e);
                default:
                    // Lets the shared database analysis act on the code first; if it returns, the
                    // generic exception below is built.
                    ObjectCommon.DataBaseExceptionAnalyse(code, e);
                    string mes;
                    try
                    {
                        // Frame 1 is the caller of this method, so the message names the method
                        // where the failure happened.
                        MethodBase method = new System.Diagnostics.StackFrame(1).GetMethod();
                        mes = string.Format("An unknown exception is raised by the method: {0}.", method.Name);
                    }
                    catch (Exception)
                    {
                        // If the stack frame cannot be read, the placeholder is left unfilled.
                        mes = "An unknown exception is raised by the method: {0}.";
                    }
                    return FIError.Exception(DefCode, mes, e);
            }
        }

        #region
        /// <summary>
        /// For Chart
        /// </summary>
        /// <param name="code">exception internal error code</param>
        public static void ExceptionGetChartData(uint code, Exception ex, string languageCode)
        {
            if (code == 0)
            {
                return;
            }
            // Several source codes can map to one user-facing code; any code mapped here always
            // ends in a throw.
            switch (code)
            {
                case 1694642177u:
                    throw FIError.Exception(1694654464u, ex);
                case 1694642178u:
                    throw FIError.Exception(1694654465u, ex);
                // Keeps its own code but is rewrapped so it carries ex as the inner exception.
                case 1694655025u:
                    throw FIError.Exception(1694655025u, ex);
                case 1694642181u:
                case 1694642182u:
                case 1694642183u:
                    throw FIError.Exception(1694654466u, ex);
                case 1694642179u:
                case 1694642180u:
                case 1694642184u:
                    throw FIError.Exception(1694654467u, ex);
                case 1694646277u:
                case 1694646278u:
                case 1694646287u:
                case 1694646288u:
                    throw FIError.Exception(1694654468u, ex);
                case 1694646280u:
                case 1694646281u:
                case 1694646282u:
                case 1694646283u:
                case 1694646284u:
                case 1694646289u:
                    throw FIError.Exception(1694654469u, ex);
                case 1694646285u:
                    throw FIError.Exception(1694654470u, ex);
                case 1694646286u:
                    throw FIError.Exception(1694654471u, ex);
                case 1694630169u:
                case 1694630176u:
                    throw FIError.Exception(1694654481u, ex);
                case 1694630152u:
                case 1694630177u:
                    throw FIError.Exception(1694654482u, ex);
                case 1694646290u:
                    throw FIError.Exception(1694654483u, ex);
                case 1694630145u:
                case 1694630161u:
                case 1694630162u:
                case 1694630178u:
                case 1694630179u:
                case 1694630180u:
                case 1694630182u:
                case 1694646279u:
                    throw FIError.Exception(1694654472u, ex);
                case 1694630166u:
                    throw FIError.Exception(1694654473u, ex);
                case 1694630167u:
                    throw FIError.Exception(1694654480u, ex);
                case 1694644480u:
                case 1694644481u:
                case 1694644482u:
                case 1694644483u:
                    throw FIError.Exception(1694654484u, ex);
                case 1694630163u:
                    throw FIError.Exception(1694654485u, ex);
                case 1694630164u:
                    throw FIError.Exception(1694654486u, ex);
                case 1694630165u:
                    throw FIError.Exception(1694654487u, ex);
                case 1694630181u:
                    throw FIError.Exception(1694654488u, ex);
                case 1694646291u:
                    throw FIError.Exception(1694654489u, ex);
                case 1694646292u:
                    throw FIError.Exception(1694654490u, ex);
                case 1694646293u:
                    throw FIError.Exception(1694654491u, ex);
                case 1694646294u:
                    throw FIError.Exception(1694654492u, ex);
                case 1694646295u:
                    throw FIError.Exception(1694654493u, ex);
                case 1694646296u:
                    throw FIError.Exception(1694654494u, ex);
                // These codes rethrow ex as it is; "throw ex" resets its stack trace.
                case 1694662681u:
                    throw ex;
                case 1694629888u:
                    throw ex;
                case 1694654544u:
                    // Prefers the message already on the exception and formats one for
                    // languageCode only when that message is empty.
                    var message = ex.Message;
                    if (string.IsNullOrEmpty(message))
                    {
                        message = ResManager.ExceptionFormat(ex, languageCode);
                    }
                    throw new Exception(message, ex);
                default:
                    // Unlisted codes go to the shared database analysis; if that returns, this
                    // method returns without throwing.
                    ObjectCommon.DataBaseExceptionAnalyse(code, ex);
                    break;
            }

        }
        #endregion
    }
}

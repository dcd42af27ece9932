/*
 * Checks before an operation runs that the calling user may perform it, and throws when any check
 * fails. Validate loads the user's UserParameters once. For each UserRightAttribute it finds the
 * target object among the call's arguments, loads its MenuData through the workspace, board or
 * chart manager, and passes both to PermissionValidate. PermissionValidate combines level and
 * owner rules from the CanSave* helpers with license flags taken from UserParameters.
 */
using Zenlanix.ServiceModel;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Models;

namespace FI.FIC
{
    public class UserRightValidate
    {
        /// <summary>
        /// Returns without checking when there are no attributes, no context or no current user.
        /// ParamNames and Paramters are parallel: a name's index selects the argument value.
        /// </summary>
        public static void Validate(ClientContext cc, UserRightAttribute[] attributes, List<string> ParamNames, object[] Paramters)
        {
            if (attributes == null || attributes.Length == 0 || cc == null || string.IsNullOrEmpty(cc.CurrentUserIID)) return;

            UserParameters userParamters = UserParametersInfo.GetUserParameters(cc);

            foreach (UserRightAttribute attribute in attributes)
            { 

                MenuData menuData = null;
                bool IsPersonal = false;

                if (!string.IsNullOrEmpty(attribute.PersonalName))
                {
                    // An argument named by PersonalName whose value converts to 2 marks the
                    // request as personal; a value that cannot convert to an integer throws.
                    int index = ParamNames.IndexOf(attribute.PersonalName);
                    if (index >= 0 && index < Paramters.Length)
                    {
                        IsPersonal = Convert.ToInt32(Paramters[index]) == 2;
                    }
                }

                if (!string.IsNullOrEmpty(attribute.ParamName))
                {
                    // ParamName may carry a path. Example: "request.ChartIID" finds the argument
                    // named "request", then GetParamValue reads its ChartIID member.
                    string paramName = attribute.ParamName.Split('.')[0];
                    int index = ParamNames.IndexOf(paramName);
                    if (index >= 0 && index < Paramters.Length)
                    {
                        object ObjectValue = GetParamValue(attribute.ParamName, Paramters[index]);
                        // RMenuType.UnKnown loads a workspace. Any other type leaves menuData
                        // null, which the permission rules treat as "no object".
                        switch (attribute.MenuType)
                        {
                            case RMenuType.UnKnown:
                                menuData = WorkspaceManager.GetWorkspaceData(ObjectValue);
                                break;
                            case RMenuType.Board:
                                menuData = BoardManager.GetBoardData(ObjectValue);
                                break;
                            case RMenuType.Chart:
                                menuData = ChartManager.GetChartData(ObjectValue);
                                break;
                        }
                    }
                }

                // The first failing attribute stops validation with a generic access error.
                if (!PermissionValidate(IsPersonal, userParamters, menuData, attribute.PermissionType))
                {
                    throw FIError.Exception(0u, "The user does not have the required access rights.");
                }
            }

           
            
        }

        /// <summary>
        /// A dot at index 0 or no dot returns the value unchanged. Otherwise the value is
        /// serialized with JObject.FromObject and the remaining path must reach a scalar JValue; a
        /// missing path, an object or array result, or any serialization error all become the same
        /// "Param Error".
        /// </summary>
        private static object GetParamValue(string ParamName, object Value)
        {
            int intDot = ParamName.IndexOf(".");
            if (intDot > 0)
            {
                try
                {
                    string obName = ParamName.Substring(intDot + 1);
                    JObject o = JObject.FromObject(Value);
                    JValue jv = o.SelectToken(obName) as JValue;
                    if (jv != null) return jv.Value;

                    throw FIError.Exception(0u, "Param Error");
                }
                catch (Exception)
                {
                    throw FIError.Exception(0u, "Param Error");
                }
            }
            else
            {
                return Value;
            }
        }

        /// <summary>
        /// flag starts true, so the Access, Save and SaveAs cases grant when no MenuData was found.
        /// The checks after the branch run in order, and later ones can override earlier results.
        /// </summary>
        private static bool PermissionValidate(bool IsPersonal, UserParameters userParameter, MenuData data, JudgePermissionType PermissionType)
        {
            bool flag = true;

            if (!IsPersonal)
            {
                #region UserParameters

                switch (PermissionType)
                {
                    case JudgePermissionType.Access:
                        if (data != null)
                        {
                            bool visable = false;
                            if (data.Level == 0 || userParameter.UserType == FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.Communicator)
                            {
                                visable = false;
                            }
                            else
                            {
                                visable = true;
                            }
                            flag = CanSaveAccessByPersonalIsVisableWhenLogout(userParameter, data.Creater, data.Level, visable, IsPersonal);
                        }
                        break;

                    case JudgePermissionType.Save:
                        if (data != null)
                        {
                            flag = CanSaveAccess(userParameter, data.Creater, data.Level);
                        }
                        break;
                    case JudgePermissionType.SaveAsPublic:
                        if (data != null)
                        {
                            flag = CanSaveAsAccess(userParameter, data.SecretType, data.Level);
                        }
                        break;
                    case JudgePermissionType.SaveAsPersonal:
                        if (data != null)
                        {
                            flag = CanSaveAsAccess(userParameter, data.SecretType, data.Level);
                        }
                        break;
                }

                #endregion

            }
            else
            {
                // For personal requests, only Save on level-0 data is checked; every other case
                // keeps the starting true.
                if (PermissionType == JudgePermissionType.Save)
                {
                    if (data != null && data.Level == 0)
                    {
                        flag = CanSaveAccess(userParameter, data.Creater, data.Level);
                    }
                }
            }

            // Communicators are always refused new boards and new charts, whatever was decided
            // above.
            if (PermissionType == JudgePermissionType.NewBoard && userParameter.UserType == FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.Communicator)
            {
                flag = false;
            }

            if (PermissionType == JudgePermissionType.NewChart && userParameter.UserType == FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.Communicator)
            {
                flag = false;
            }

            // ChartAccess is refused only when no chart data was loaded.
            if (PermissionType == JudgePermissionType.ChartAccess && data == null)
            {
                flag = false;
            }

            // Communicators skip this block and keep the earlier result. These five chart classes
            // go through ALertCanSaveAccess, which ignores SecretType, and all others go through
            // ChartCanSaveAccess.
            if (PermissionType == JudgePermissionType.ChartSave && userParameter.UserType != FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.Communicator)
            {
                if (data.ChartClassIID == "DD84F196-0028-4E38-A36D-27C214F65C53" || data.ChartClassIID == "2CA6E0D1-D675-4A2C-8BEF-325CFCD674BB"
                    || data.ChartClassIID == "1A810091-A69B-4FD0-9A4C-5D57AF7EBE7F" || data.ChartClassIID == "A43A7DC9-F8F3-4202-84F8-34B3239960CC"
                    || data.ChartClassIID == "FBA92B54-E4A1-4CED-8C71-72BA307909C5")
                {
                    flag = ALertCanSaveAccess(userParameter, data.Creater, data.Level);
                }
                else
                {
                    flag = ChartCanSaveAccess(userParameter, data.Creater, data.Level, data.SecretType);
                }
            }

            if (PermissionType == JudgePermissionType.ChartSaveAsPersonal && userParameter.UserType != FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.Communicator)
            {
                flag = CanSaveAsAccess(userParameter, data.SecretType, data.Level);
            }

            // Runs last, so it can only turn a grant into a denial: each listed class also needs
            // its license or feature flag from UserParameters.
            if (PermissionType == JudgePermissionType.ChartSave || PermissionType == JudgePermissionType.ChartSaveAsPersonal)
            {
                if (data.ChartClassIID == "DFEB1C9A-10A3-4BA3-BAD1-DA5108C703EA" && !userParameter.EnableFRPTChart)
                {
                    flag = false;
                }
                else if (data.ChartClassIID == "3E47D021-F7E6-42EC-96E3-C4626C7E176B" && !userParameter.ScatteChartEnable)
                {
                    flag = false;
                }
                else if (data.ChartClassIID == "2254A334-3C12-4F1C-A12C-82FADA556BA4" && !userParameter.ColumnAndLineChartEnable)
                {
                    flag = false;
                }
                else if (data.ChartClassIID == "7F8C5164-5960-4A65-9501-3DF88F90F4E5" && !userParameter.FreeReportChartEnable)
                {
                    flag = false;
                }
            }

            return flag;
        }

        /// <summary>
        /// Requires CanAccessSave. At level 0, an unowned object (empty GUID or null owner) or one
        /// owned by the login user, compared case-insensitively, passes. At level 1,
        /// CanAccessPublic decides. All other levels are refused.
        /// </summary>
        private static bool CanSaveAccessByPersonalIsVisableWhenLogout(UserParameters userParameters, string ownerId, int level, bool visable, bool IsPersonal)
        {
            bool ret = false;
            if (userParameters != null && userParameters.CanAccessSave)
            {
                if (level == 0)
                {
                    if (ownerId == Guid.Empty.ToString() || ownerId == null)
                    {
                        ret = true;
                    }
                    else if (userParameters.LoginUserIID.Equals(ownerId, StringComparison.OrdinalIgnoreCase))
                    {
                        ret = true;
                    }
                }
                else if (level == 1)
                {
                    if (userParameters.CanAccessPublic)
                    {
                        ret = true;
                    }
                }
                else if (level >= 11)
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// At level 10 or above, an unowned object passes, and an owned one passes only with a
        /// non-zero SecretType and CanSaveOtherUserObject; CanAccessSave is not consulted there.
        /// Lower levels fall back to CanSaveAccess.
        /// </summary>
        private static bool ChartCanSaveAccess(UserParameters userParameter, string OwnerId, int Level, int SecretType)
        {
            bool flag = false;
            if (userParameter != null)
            {
                if (Level >= 10)
                {
                    if (OwnerId == Guid.Empty.ToString()|| OwnerId==null)
                    {
                        flag = true;
                    }
                    else if (SecretType != 0 && userParameter.CanSaveOtherUserObject)
                    {
                        flag = true;
                    }
                }
                else
                {
                    flag = CanSaveAccess(userParameter, OwnerId, Level);
                }
            }
            return flag;
        }

        /// <summary>
        /// Like ChartCanSaveAccess, but an owned object at level 10 or above needs only
        /// CanSaveOtherUserObject, whatever its SecretType.
        /// </summary>
        private static bool ALertCanSaveAccess(UserParameters userParameter, string OwnerId, int Level)
        {
            bool flag = false;
            if (userParameter != null)
            {
                if (Level >= 10)
                {
                    if (OwnerId == Guid.Empty.ToString() || OwnerId == null)
                    {
                        flag = true;
                    }
                    else if (userParameter.CanSaveOtherUserObject)
                    {
                        flag = true;
                    }
                }
                else
                {
                    flag = CanSaveAccess(userParameter, OwnerId, Level);
                }
            }
            return flag;
        }

        /// <summary>
        /// Example: SecretType 0 at level 11 is always refused, while SecretType 0 at level 10 is
        /// decided by CanAccessSave.
        /// </summary>
        private static bool CanSaveAsAccess(UserParameters userParameter, int SecretType, int Level)
        {
            bool ret = false;
            if (userParameter != null)
            {
                if (SecretType == 0 && Level > 10)
                {
                    return false;
                }
                if (userParameter.CanAccessSave)
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Only levels 0 and 1 can ever be saved through this rule. At level 0, a null owner is
        /// allowed in the same way as the empty GUID.
        /// </summary>
        private static bool CanSaveAccess(UserParameters userParameter, string OwnerId, int Level)
        {
            bool ret = false;
            // Communicators have CanAccessSave false, so they never pass this rule.
            if (userParameter != null && userParameter.CanAccessSave)
            {
                #region Level
                if (Level == 0)
                {
                    if (OwnerId == Guid.Empty.ToString() || OwnerId == null)
                    {
                        ret = true;
                    }
                    else if (userParameter.LoginUserIID.Equals(OwnerId.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        ret = true;
                    }

                }
                else if (Level == 1)
                {
                    if (OwnerId == Guid.Empty.ToString())// 新建未保存
                    {
                        if (userParameter.CanAccessPublic)
                        {
                            ret = true;
                        }
                    }
                    else if (userParameter.CanAccessPublic)
                    {
                        ret = true;
                    }

                }
                #endregion
            }
            return ret;
        }


    }
}

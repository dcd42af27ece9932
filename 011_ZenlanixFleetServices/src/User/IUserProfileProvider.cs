/*
 * Declares per-user profile storage within a company: grid layouts keyed by menu, widgets keyed by
 * category, named string parameters, and the locations and departments linked to a user.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.User
{
    /// <summary>
    /// The remote service that UserProfileProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IUserProfileProvider
    {
        void DeleteGridLayout(string companyid, int layoutid);
        int[] GetDepartmentIdByUser(string companyid, string useriid);
        UserGridLayoutInfo GetGridLayout(string companyid, string useriid, string menu);
        UserGridLayoutInfo[] GetGridLayouts(string companyid, string useriid, string menu);
        int[] GetLocationIdByUser(string companyid, string useriid);
        /// <summary>
        /// Values travel as strings under a parameter name, and SetUserParam is the matching write.
        /// </summary>
        string GetUserParams(string companyid, string useriid, string paramname);
        /// <summary>
        /// Goes the other way from GetLocationIdByUser and GetDepartmentIdByUser, taking one
        /// location id and one department id together and returning strings.
        /// </summary>
        string[] GetUsersByLocAndDep(string companyid, int locationid, int departmentid);
        UserWidgetInfo[] GetWidgets(string companyid, string useriid, string category);
        void SaveUserDepartments(string companyid, string useriid, int[] departmentids);
        void SaveUserLocations(string companyid, string useriid, int[] locationids);
        /// <summary>
        /// SaveWidgetLayout sends a single widget and SaveWidgets an array, and neither takes a
        /// user id apart from the widget data.
        /// </summary>
        void SaveWidgetLayout(string companyid, UserWidgetInfo widget);
        void SaveWidgets(string companyid, UserWidgetInfo[] widgets);
        int SetGridLayout(string companyid, UserGridLayoutInfo layout, bool isglobal);
        void SetUserParam(string companyid, string useriid, string paramname, string value);
    }
}

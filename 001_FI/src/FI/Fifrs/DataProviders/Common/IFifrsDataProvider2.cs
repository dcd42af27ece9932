using System.Collections.Generic;

namespace FI.Fifrs.DataProviders.Common
{
    /// <summary>
    /// A data provider that also presents the transactions itself: as HTML text or as an Excel
    /// file. parameters carries extra settings, such as "Title" and "SubTitle".
    /// </summary>
    public interface IFifrsDataProvider2 : IFifrsDataProvider
    {
        string GetGLTransHtmlText(string languageCode, int year, int month, string account, string subaccount,
            List<string> departments, List<string> locations, int digits, List<KeyValuePair<string, string>> parameters);

        byte[] GlTransToExcel(string languageCode, int year, int month, string account, string subaccount,
            List<string> departments, List<string> locations, int digits, List<KeyValuePair<string, string>> parameters);
    }
}

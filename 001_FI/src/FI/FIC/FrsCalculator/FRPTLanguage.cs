/*
 * Looks up localized text through ResManager for a language id: GetResource adds "FI_FRS_" in
 * front of the key, while GetResourceByKey passes the key as given.
 */
namespace FI.FIC.FrsCalculator
{
    public static class FRPTLanguage
    {
        public const string DefaultLanguage = "en-us";

        public static string GetResource(this string lgid, string v)
        {
            return ResManager.GetLanguage(lgid, "FI_FRS_" + v);
        }

        public static string GetResourceByKey(string lgid, string Key)
        {
            return ResManager.GetLanguage(lgid, Key);
        }
    }
}

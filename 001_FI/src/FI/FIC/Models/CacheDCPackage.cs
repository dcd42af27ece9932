/*
 * Keeps package byte arrays in one static dictionary keyed by string; the property returns that
 * same dictionary, so callers share it.
 */
using System.Collections.Generic;

namespace FI.FIC.Models
{
    public class CacheDCPackage
    {
        private static Dictionary<string, byte[]> _dcPackageData = new Dictionary<string, byte[]>();
        public static Dictionary<string, byte[]> dcPackageData
        {
            get
            {
                return _dcPackageData;
            }
        }
    }
}

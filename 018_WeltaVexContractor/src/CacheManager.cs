/*
 * Wraps the fleet SystemUtil service cache, scoping every key to a per-company region, "FLEET_"
 * plus the upper-cased CompanyID. All failures are swallowed: Remove and SetValue fail silently
 * and GetValue returns null, so a caller cannot tell a miss from an error.
 */
using Zenlanix.Data;
using System;


namespace WeltaVex.Contractor
{
    public static  class CacheManager
    {
        private static string CacheRegion
        {
            get
            {
                return "FLEET_" + SystemParams.CompanyID.ToUpper();
            }
        }
        public static void Remove(string key)
        {
            var svc = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>();

            try
            {
                svc.RemoveCache(CacheRegion, key);
            }
            catch
            {
            }
        }

        public static void SetValue(string key,byte[] buffer,TimeSpan expire)
        {
            var svc = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>();

            try
            {
                // The expiry is truncated to whole seconds; 1.9 seconds becomes 1.
                svc.SetCache(CacheRegion, key, buffer, (int)expire.TotalSeconds);
            }
            catch
            {
            }
        }

        public static byte[] GetValue(string key)
        {
            // Client creation sits inside the try here, so a failure to create it also yields
            // null.
            try
            {
                var svc = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.SystemUtil>();

                return svc.GetCache(CacheRegion, key);
            }
            catch
            {
                return null;
            }
        }
    }
}

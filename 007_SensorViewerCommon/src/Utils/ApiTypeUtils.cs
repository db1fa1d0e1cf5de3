/*
 * Reports which sensor API types the running Windows version can use, judged from
 * Environment.OSVersion, and picks a default. GetListOfApi pairs every ApiType except None with
 * that check, and GetDefaultApiType picks Windows10 when its check passes and Windows7 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SensorViewer.Common.Enums;
using static System.Environment;

namespace SensorViewer.Common.Utils
{
    public static class ApiTypeUtils
    {
        /// <summary>
        /// Every ApiType except None, each paired with whether this OS can use it.
        /// </summary>
        public static List<KeyValuePair<ApiType, bool>> GetListOfApi()
        {
            return Enum.GetValues(typeof(ApiType)).Cast<ApiType>().Where(api => api != ApiType.None).Select(api => new KeyValuePair<ApiType, bool>(api, CheckApiAvaibility(api))).ToList();
        }


        private static bool CheckApiAvaibility(ApiType apiType)
        {
            switch (apiType)
            {
                case ApiType.Windows7:
                    return true;
                case ApiType.Windows8:
                    // True only when the major version is 6 and the minor is 2 or higher, e.g. 6.1
                    // → false and 10.0 → false.
                    return ((OSVersion.Version.Major == 6) && (OSVersion.Version.Minor >= 2));
                case ApiType.Windows10:
                    // Any major version of 10 or above passes, e.g. 10.0 → true and 6.3 → false.
                    return ((OSVersion.Version.Major >= 10) || ((OSVersion.Version.Major == 10) && (OSVersion.Version.Minor >= 0)));
                // Any other member, None included, counts as unavailable.
                default:
                    return false;
            }
        }

        public static ApiType GetDefaultApiType()
        {
            if (!CheckApiAvaibility(ApiType.Windows10))
                return ApiType.Windows7;
            else
                return ApiType.Windows10;
        }
    }
}

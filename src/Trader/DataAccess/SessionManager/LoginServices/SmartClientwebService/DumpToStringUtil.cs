/*
 * Turns a login-information result into readable text for logging. One pass reflects over the
 * result's public instance properties and writes name:value pairs. A second pass formats the
 * server and service endpoint lists in detail. Properties whose type is an array or ServiceInfo
 * are left out of the reflection pass, because the second pass prints them. Error and update
 * objects are flattened to pipe-separated fields so that their contents appear instead of a type
 * name.
 */
using System;
using System.Linq;
using System.Reflection;
using QUAREVIA.Trader.DataAccess.SCWebService;
using Environment = System.Environment;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    /// <summary>
    /// Helper tool for debug purpose.
    /// </summary>
    /// <remarks>
    /// Contains functions necessary for web service communication result parsing.
    /// <para>
    /// Allows to convert web service communication results to readable string format.
    /// </para>
    /// </remarks>
    internal static class DumpToStringUtil
    {
        public static string DumpWebServiceResults(TraderLoginInfo2 results)
        {
            // A null result yields the "N/A" placeholder rather than an exception, so callers can
            // log the dump without checking first.
            if (results == null)
            {
                return "N/A";
            }
            try
            {
                var builder = new System.Text.StringBuilder();
                // Only public instance properties are read; static and non-public members are not
                // dumped.
                foreach (var pi in results.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Arrays and ServiceInfo values are excluded here because
                    // ServicesInformationToString prints them. Each kept property starts on a new
                    // line indented by six spaces, e.g. "      Name:value".
                    if (notServiceList(pi.PropertyType))
                        builder.AppendFormat(Environment.NewLine + "      " +
                            "{0}:{1}",
                            pi.Name,
                            dumpNonTrivialTypes(pi.GetValue(results, null))
                            );
                }
                return builder.ToString();
            }
            catch (Exception e)
            {
                // Any reflection or property-getter exception is caught so the logging call cannot
                // throw; the text then names the runtime type and the exception message.
                return string.Format("Unable to dump members for {0} : {1}",
                    results.GetType(),
                    e.Message);
            }
        }

        /// <summary>
        /// Expands the two nested types that would otherwise print only as a type name. Any other
        /// value, including null, is returned unchanged, and AppendFormat writes a null argument as
        /// empty text.
        /// </summary>
        private static object dumpNonTrivialTypes(object o)
        {
            var swErr = o as SmartClientWebServiceError;
            if (swErr != null)
            {
                return string.Format("{0}|{1}",
                    swErr.Number,
                    swErr.Message);
            }

            var update = o as UpdateInfo;
            if (update != null)
            {
                return string.Format("{0}|{1}|{2}|{3}",
                    update.Status,
                    update.NewVersion,
                    update.Url,
                    update.Details);
            }
            return o;
        }

        public static string ServicesInformationToString(TraderLoginInfo2 results)
        {
            if (results == null)
                return string.Empty;
            // The primary gateway is printed by serviceToString on its own line. For each list,
            // the compiler picks the serverListToString overload that matches the array type of
            // that property.
            return Environment.NewLine + serviceToString("      Primary Gateway Server", results.GatewayService)
            + serverListToString("      Gateway Server", results.GatewayServers)
            + Environment.NewLine + serverListToString("      News servers:", results.NewsServers)
            + Environment.NewLine + serverListToString("      Auth services:", results.LoginServers);
        }

        private static bool notServiceList(Type type)
        {
            // A null type also returns false, so such a property is skipped as well.
            return type != null && !(type.IsArray || type == typeof(ServiceInfo));
        }

        private static string serverListToString(string serverName, ServiceInfo[] serviceInfoList)
        {
            // An empty or missing list contributes nothing, not even its label.
            if (serviceInfoList == null || !serviceInfoList.Any())
                return string.Empty;
            var sb = new System.Text.StringBuilder();
            foreach (var serviceInfo in serviceInfoList)
                sb.AppendFormat("{0}{1}", Environment.NewLine, serviceToString(serverName, serviceInfo));
            return sb.ToString();
        }

        private static string serviceToString(string serverName, ServiceInfo serviceInfo)
        {
            // A missing entry still prints its label with N/A, so the gap is visible in the log.
            if (serviceInfo == null)
                return serverName + ": N/A";
            return string.Format("{0}: ServiceInfo <Address: {1}; " +
                                 "Port: {2}; " +
                                 "TargetSubsystem: {3}; " +
                                 "IsEncrypted: {4}; " +
                                 "IsCompressed: {5}>",
                                 serverName,
                                 serviceInfo.Address,
                                 serviceInfo.Port,
                                 serviceInfo.TargetSubsystem,
                                 serviceInfo.IsEncrypted,
                                 serviceInfo.IsCompressed);
        }

        private static string serverListToString(string serversPrefix, string[] servers)
        {
            // With no servers only the prefix comes back, e.g. "      News servers:". Otherwise
            // the names are comma-joined after a space, e.g. "      Auth services: a, b".
            if (servers == null || !servers.Any())
                return serversPrefix;
            return string.Format("{0} {1}", serversPrefix, string.Join(", ", servers));
        }
    }
}

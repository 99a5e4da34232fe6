/*
 * Reads hardware and operating system descriptors through WMI. Each public getter names one WMI
 * class and property and delegates to getSystemInfo, which returns that property from the first
 * instance found, or null when there is none or the query fails, with the failure logged. Values
 * are returned as strings; physical memory is converted to whole megabytes.
 */
using System;
using System.Globalization;
using System.Management;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.Core.Utility
{
    public static class SystemManagementUtility
    {
        /// <summary>
        /// Bytes per megabyte: 2^20 = 1,048,576.
        /// </summary>
        private static double BYTES_TO_MEGABYTES = Math.Pow(2, 20);

        public static string GetPhysicalMemoryMB()
        {
            // The value is boxed as ulong for the cast to succeed; anything else gives null.
            // Example: 17,179,869,184 bytes / 1,048,576 = 16384, returned as "16384 MB".
            var memory = getSystemInfo("Win32_ComputerSystem", "TotalPhysicalMemory") as ulong?;
            if (memory == null)
            {
                return null;
            }
            return Math.Round(memory.Value/BYTES_TO_MEGABYTES).ToString(CultureInfo.InvariantCulture) + " MB";
        }

        public static string GetProcessorName()
        {
            return getSystemInfo("Win32_Processor", "Name")?.ToString();
        }

        public static string GetOperationSystemName()
        {
            return getSystemInfo("Win32_OperatingSystem", "Caption")?.ToString();
        }

        public static string GetSystemEnclosureManufacturer()
        {
            return getSystemInfo("Win32_SystemEnclosure", "Manufacturer")?.ToString();
        }

        public static string GetSystemEnclosure_SKU()
        {
            return getSystemInfo("Win32_SystemEnclosure", "SKU")?.ToString();
        }

        public static string GetSystemEnclosureSerialNumber()
        {
            return getSystemInfo("Win32_SystemEnclosure", "SerialNumber")?.ToString();
        }

        public static string GetBIOSManufacturer()
        {
            return getSystemInfo("Win32_BIOS", "Manufacturer")?.ToString();
        }

        public static string GetBIOSSMBIOSBIOSVersion()
        {
            return getSystemInfo("Win32_BIOS", "SMBIOSBIOSVersion")?.ToString();
        }

        public static string GetBIOSSMBIOSMajorVersion()
        {
            return getSystemInfo("Win32_BIOS", "SMBIOSMajorVersion")?.ToString();
        }

        public static string GetBIOSSMBIOSMinorVersion()
        {
            return getSystemInfo("Win32_BIOS", "SMBIOSMinorVersion")?.ToString();
        }

        /// <summary>
        /// Only the first instance is read: break leaves the loop after the finally disposes it.
        /// Any exception, such as an unavailable WMI service or unknown class, is logged and null
        /// is returned.
        /// </summary>
        private static object getSystemInfo(string wmiClassName, string propertyName)
        {
            object result = null;

            ManagementObjectSearcher searcher = null;
            try
            {
                searcher = new ManagementObjectSearcher("select * from " + wmiClassName);

                foreach (ManagementBaseObject share in searcher.Get())
                {
                    try
                    {
                        result = share[propertyName];
                        break;
                    }
                    finally
                    {
                        share.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                ComponentHome<ILogger>.GetComponent().Error("Unable to get system information.", ex);
            }
            finally
            {
                if (searcher != null)
                {
                    searcher.Dispose();
                }
            }

            return result;
        }
    }
}

using System;
using System.IO;
using System.Reflection;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Provides properties to access the main QUAREVIA application data folders
    /// </summary>
    public static class ApplicationFolders
    {
        /// <summary>
        /// Gets the path to the folder to store application roaming data.
        /// This will typically be the name of the running application.
        /// </summary>
        public static string RoamingApplicationDataFolderPath
        {
            // Throws InvalidOperationException when the system has no roaming folder for the user;
            // the folder itself is never created here.
            get
            {
                string dataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (String.IsNullOrEmpty(dataFolderPath))
                {
                    throw new InvalidOperationException("ApplicationData folder for current user doesn't exist in the system");
                }

                // The result depends on the entry assembly's attributes, so executables with
                // different company or product values get different folders.
                return getProductFolderPath(dataFolderPath);
            }
        }

        /// <summary>
        /// Gets the path to the folder to store application roaming data. If such folder doesn't exit then returns
        /// ApplicationData folder path.
        /// </summary>
        public static string RoamingApplicationDataFolderPathSafe
        {
            // Only ConfigurationAttributeNotFoundException is caught; an InvalidOperationException
            // from the property above still propagates.
            get
            {
                try
                {
                    return RoamingApplicationDataFolderPath;
                }
                catch (ConfigurationAttributeNotFoundException)
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }
            }
        }

        /// <summary>
        /// Gets the path to the folder to store application non-roaming data.
        /// This will typically be the name of the running application.
        /// </summary>
        public static string LocalApplicationDataFolderPath
        {
            get
            {
                string dataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (String.IsNullOrEmpty(dataFolderPath))
                {
                    throw new InvalidOperationException("Local ApplicationData folder for current user doesn't exist in the system");
                }
                return getProductFolderPath(dataFolderPath);
            }
        }

        /// <summary>
        /// Returns a folder path for Application Data for all the users
        /// </summary>
        public static string AllUsersApplicationDataFolderPath
        {
            get
            {
                // Every user resolves to the same path for a given company and product name.
                string dataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (String.IsNullOrEmpty(dataFolderPath))
                {
                    throw new InvalidOperationException("Common ApplicationData doesn't exist in the system");
                }
                return getProductFolderPath(dataFolderPath);
            }
        }


        /// <summary>
        /// Appends company, then product. With no assembly attributes, base "C:\Data" gives
        /// "C:\Data\QUAREVIA\Test".
        /// </summary>
        private static string getProductFolderPath(string baseDataFolderPath)
        {
            return Path.Combine(Path.Combine(baseDataFolderPath, companyName), productName);
        }

        /// <summary>
        /// Provides a value of the 'companyName' attribute. If it's unspecified then hardcoded static default value is
        /// returned. This token is used to prevent QUAREVIA Application data from being mixed with other vendors' data
        /// </summary>
        private static string companyName
        {
            get
            {
                // GetEntryAssembly returns null when the process was started from unmanaged code,
                // and the default name is used then.
                var assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    // get AssemblyCompany attribute from the entry assembly
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    if (attributes != null && attributes.Length != 0)
                    {
                        // Only the first attribute is taken; a blank or whitespace-only company
                        // value also falls back to the default.
                        var companyAttribute = attributes[0] as AssemblyCompanyAttribute;
                        if (companyAttribute != null && companyAttribute.Company != null)
                        {
                            //"trim" the property value
                            string propertyValue = companyAttribute.Company.Trim();
                            if (propertyValue != string.Empty)
                            {
                                return propertyValue;
                            }
                        }
                    }
                }

                // if we fail for some reason to iterrogate entry assembly then return a hardcoded default value
                return "QUAREVIA";
            }
        }

        /// <summary>
        /// Provides a value the 'productName' attribute. If it's unspecified then hardcoded static default value is
        /// returned. This token is used to share QUAREVIA data among all QUAREVIA application of a specified product 
        /// </summary>
        private static string productName
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    // get AssemblyProduct attribute from the entry assembly
                    object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    if (attributes != null && attributes.Length != 0)
                    {
                        // Same rules as companyName: first attribute only, trimmed, and blank
                        // values fall back to the default below.
                        var productAttribute = attributes[0] as AssemblyProductAttribute;
                        if (productAttribute != null && productAttribute.Product != null)
                        {
                            //"trim" the property value
                            string propertyValue = productAttribute.Product.Trim();
                            if (propertyValue != string.Empty)
                            {
                                return propertyValue;
                            }
                        }
                    }
                }

                // if we fail for some reason to iterrogate entry assembly then return a hardcoded default value
                return "Test";
            }
        }
    }
}

/*
 * Registers a "unicaster" element in Unity configuration, whose contents are read as a
 * UnicasterConfigurationSection wrapped in ConfigurationValueElement.
 */
using System.Configuration;
using Microsoft.Practices.Unity.Configuration;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
    internal sealed class UnicasterConfigurationUnityExtension : SectionExtension
    {
        public override void AddExtensions(SectionExtensionContext context)
        {
            context.AddElement<ConfigurationValueElement<UnicasterConfigurationSection>>("unicaster");
        }
    }
}

/*
 * Gives IFeatureEnablementsManager a typed ComponentHome access point, and the private constructor
 * stops anyone creating instances of it.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement
{
    public sealed class FeatureEnablementsManagerHome : ComponentHome<IFeatureEnablementsManager> 
	{
        private FeatureEnablementsManagerHome()
		{
		}
	}
}

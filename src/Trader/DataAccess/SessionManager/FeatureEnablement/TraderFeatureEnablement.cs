/*
 * Immutable feature entry from the web service. Id and GroupId identify the feature, and InfoBit
 * with InfoGroup feed the news bit string. A default instance has zeros and a null Name.
 */
namespace QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement
{
    public struct TraderFeatureEnablement
    {
        public readonly int Id;
        public readonly int GroupId;
        public readonly string Name;
        public readonly int InfoBit;
        public readonly int InfoGroup;

        public TraderFeatureEnablement(int id, int groupId, string name, int infoBit, int infoGroup)
        {
            Id = id;
            GroupId = groupId;
            Name = name;
            InfoBit = infoBit;
            InfoGroup = infoGroup;
        }
    }
}

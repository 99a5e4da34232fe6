/*
 * Holds a commodity's session groups under a CommodityId written as an XML attribute, with a
 * sorted view and a minimum effective start date. Groups are added one at a time or merged through
 * Apply. A time-range query returns the same interface, and a single group is found by its id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument;

namespace QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces
{
  public interface ICommoditySessionMetadata : ISerializable, IAssignable
  {
    [XmlAttribute]
    int CommodityId { get; }

    IList<SessionGroup> SessionGroups { get; }

    IList<SessionGroup> SortedSessionGroups { get; }

    DateTime MinimumEffectiveStartDate { get; }

    void SetMinimumEffectiveStartDate(DateTime minDateTime);

    void AddSessionGroup(SessionGroup sessionGroup);

    void Apply(ICommoditySessionMetadata sessionMetadata);

    ICommoditySessionMetadata GetSessionGroupsForTimeRange(ITimeRange timeRange);

    SessionGroup GetSessionGroupById(int sessionGroupId);
  }
}

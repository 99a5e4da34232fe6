/*
 * Holds a commodity's holidays under a CommodityId written as an XML attribute, along with a
 * minimum effective date. Holidays are added one at a time or merged from another instance through
 * Apply. Queries by time range or by holiday id return the same interface, and a single holiday is
 * looked up by its commodity holiday id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces
{
  public interface ICommodityHolidayMetadata : ISerializable, IAssignable
  {
    [XmlAttribute]
    int CommodityId { get; }

    IList<CommodityHoliday> CommodityHolidays { get; }

    DateTime MinimumEffectiveHolidayDate { get; }

    void SetMinimumEffectiveHolidayDate(DateTime minDateTime);

    void AddCommodityHoliday(CommodityHoliday commodityHoliday);

    void Apply(ICommodityHolidayMetadata commodityHolidaynMetadata);

    ICommodityHolidayMetadata GetCommodityHolidaysForTimeRange(ITimeRange timeRange);

    ICommodityHolidayMetadata GetCommodityHolidaysByHolidayId(int holidayId);

    CommodityHoliday GetCommodityHolidayById(int commodityHolidayId);
  }
}

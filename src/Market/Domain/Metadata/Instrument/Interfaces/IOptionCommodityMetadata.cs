using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;


namespace QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces
{

  ///<summary>
  ///</summary>
  public interface IOptionCommodityMetadata : ICommodityMetadata, ISerializable, IAssignable
  {
    /// <summary>
    /// 
    /// </summary>
    event EventHandler<OptionSeriesEventArgs> OptionSeriesAdded;

    /// <summary>
    /// 
    /// </summary>
    event EventHandler<OptionSeriesEventArgs> OptionSeriesRemoved;

    /// <summary>
    /// ExerciseType. Read/Write Property.
    /// </summary>
    ExerciseType ExerciseType { get; }

    /// <summary>
    /// Option Series. Read/Write Property.
    /// </summary>
    IList<IOptionSeriesMetadata> OptionSeries { get; }

    /// <summary>
    /// Returns an OptionSeries within the OptionSeries list that has the specified OptionSeriesId 
    /// </summary>
    /// <param name="optionSeriesId"></param>
    /// <returns>Null if OptionSeries not in OptionSeries list</returns>
    IOptionSeriesMetadata GetOptionSeries(int optionSeriesId);

    /// <summary>
    /// Adds an OptionSeries to the OptionSeries list. Returns True if the OptionSeries was inserted into OptionSeries list
    /// Exceptions Argument null exception if input parameter is null
    /// </summary>
    /// <param name="optionSeries"></param>
    /// <returns></returns>
    bool AddOptionSeries(IOptionSeriesMetadata optionSeries);

    /// <summary>
    /// Removes an OptionSeries from the OptionSeries list. Returns True if the OptionSeries was removed from OptionSeries list
    /// </summary>
    /// <param name="optionSeries"></param>
    /// <returns></returns>
    bool RemoveOptionSeries(IOptionSeriesMetadata optionSeries);

    /// <summary>
    /// OptionSeriesCount. Read Only Property.
    /// </summary>
    int? OptionSeriesCount { get; }
  }
}

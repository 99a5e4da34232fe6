using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
  /// <summary>
  /// Filter by account id.
  /// </summary>
  public sealed class InstrumentPositionByAccountIdFilter : FilterBase<IRealtimeInstrumentPosition>
  {
    private readonly int _accountId;

    /// <summary>
    /// Initializes a new instance of the <see cref="InstrumentPositionByAccountIdFilter"/> class.
    /// </summary>
    /// <param name="accountId">The account id.</param>
    public InstrumentPositionByAccountIdFilter(int accountId)
    {
      // Only non-negative account ids pass this check; zero is accepted.
      QUAREVIAUtils.VerifyArgument(accountId >= 0, "accountId");
      _accountId = accountId;
    }

    /// <summary>
    /// Matchers the specified instrument position.
    /// </summary>
    /// <param name="realtimeInstrumentPosition">The instrument position.</param>
    /// <returns></returns>
    public override bool Matches(IRealtimeInstrumentPosition realtimeInstrumentPosition)
    {
      // Compares account ids for exact equality. The filter holds only the id, so one instance can
      // be reused for the same account.
      return realtimeInstrumentPosition.Position.Account.AccountId == _accountId;
    }
  }

  /// <summary>
  /// Defines filter for display only instrument positions that have value of the total long trades and value of the total short trades more then zero. 
  /// </summary>
  public sealed class InstrumentPositionByHasMatchedTradesFilter : FilterBase<IRealtimeInstrumentPosition>
  {
    /// <summary>
    /// The filter keeps no state, so one shared instance serves all callers. The private
    /// constructor keeps it the only instance.
    /// </summary>
    private static readonly FilterBase<IRealtimeInstrumentPosition> _instance = new InstrumentPositionByHasMatchedTradesFilter();

    /// <summary>
    /// Filters for display only instrument positions that have value of the total long trades and value of the total short trades more then zero.
    /// </summary>
    public static FilterBase<IRealtimeInstrumentPosition> Instance
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return _instance; }
    }

    private InstrumentPositionByHasMatchedTradesFilter()
    {
    }

    /// <summary>
    /// Matchers the specified instrument position.
    /// </summary>
    /// <param name="realtimeInstrumentPosition">The instrument position.</param>
    /// <returns></returns>
    public override bool Matches(
      IRealtimeInstrumentPosition realtimeInstrumentPosition)
    {
      IInstrumentPosition position = realtimeInstrumentPosition.Position;
      // Both totals must be strictly positive. A position with trades on one side only, or with
      // either total at zero, is excluded.
      return position.TotalLongValue > 0 && position.TotalShortValue > 0;
    }
  }

  /// <summary>
  /// Defines filter for open instrument positions
  /// </summary>
  public sealed class InstrumentPositionByIsOpenPositionFilter : FilterBase<IRealtimeInstrumentPosition>
  {
    private static readonly FilterBase<IRealtimeInstrumentPosition> _instance = new InstrumentPositionByIsOpenPositionFilter();

    /// <summary>
    /// Filters for open instrument positions
    /// </summary>
    public static FilterBase<IRealtimeInstrumentPosition> Instance
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return _instance; }
    }

    private InstrumentPositionByIsOpenPositionFilter()
    {
    }

    /// <summary>
    /// Matchers the specified filtering object.
    /// </summary>
    /// <param name="realtimeInstrumentPosition">The filtering object</param>
    /// <returns></returns>
    public override bool Matches(
      IRealtimeInstrumentPosition realtimeInstrumentPosition)
    {
      IInstrumentPosition position = realtimeInstrumentPosition.Position;
      // Any non-zero net counts as open, whether long (positive) or short (negative). A flat
      // position is excluded even if it has past trades.
      return position.NetPosition != 0;
    }
  }
}

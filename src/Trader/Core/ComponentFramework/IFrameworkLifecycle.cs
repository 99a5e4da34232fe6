namespace QUAREVIA.Trader.Core.ComponentFramework
{
  /// <summary>
  /// The life cycle of the framework.
  /// </summary>
  [ComponentName("FrameworkLifecycle")]
  public interface IFrameworkLifecycle
  {
    /// <summary>
    /// Whether the framework is working or not.
    /// </summary>
    bool IsWorking { get; }
  }
}

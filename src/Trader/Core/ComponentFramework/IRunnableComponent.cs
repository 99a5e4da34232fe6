namespace QUAREVIA.Trader.Core.ComponentFramework
{
  /// <summary>
  /// Represents runnable component: provides means to start/stop the component.
  /// </summary>
  public interface IRunnableComponent
  {
    /// <summary>
    /// Starts the component.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops the component.
    /// </summary>
    void Stop();
  }
}

namespace QUAREVIA.Trader.Core.ComponentFramework
{
  /// <summary>
  /// Provides client-application's settings folder and logs folder paths.
  /// </summary>
  public interface IPathProvider
  {
    /// <summary>
    /// Plain strings with no trailing separator promised, so join them with Path.Combine.
    /// </summary>
    string LogFilesFolder { get; }

    string SettingsFolder { get; }
  }
}

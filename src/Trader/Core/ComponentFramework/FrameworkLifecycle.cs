/*
 * Tracks the framework's run state along one forward path: an implementation starts working, Stop
 * clears the working flag, Shutdown sets the shut-down flag, and IsWorking reports the working
 * flag. Out-of-order calls, such as Shutdown before Stop, or Stop or IsWorking after shutdown, are
 * only logged together with the current stack trace; the state still changes and nothing is
 * thrown.
 */
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Core.ComponentFramework {
  /// <summary>
  /// Allowed only on interfaces, at most once per interface, and not inherited by derived
  /// interfaces.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Interface, AllowMultiple = false,
    Inherited = false)]
  public sealed class ComponentNameAttribute : System.Attribute {
    private readonly string _name;

    public ComponentNameAttribute(string name) {
      _name = name;
    }

    public string Name { [System.Diagnostics.DebuggerStepThrough] get { return _name; } }
  }

  public sealed class FrameworkLifecycleHome
      : ComponentHome<IFrameworkLifecycle> {
    private FrameworkLifecycleHome() {
    }
  }

  internal sealed class FrameworkLifecycleImpl : IFrameworkLifecycle {
    private bool _working;
    private bool _shutdown;

    private readonly ILogger _logger;


    public FrameworkLifecycleImpl(ILogger logger) {
      QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

      _logger = logger;
      _working = true;
    }

    public bool IsWorking {
      get {
        if (_shutdown) {
          reportError("Components should not work because framework already shutdown.");
        }

        return _working;
      }
    }

    internal void Stop() {
      if (_shutdown) {
        reportError("You can't stop framework because it is already shutdown.");
      }
      _working = false;
    }

    internal void Shutdown() {
      if (_working) {
        reportError("Framework should be stopped before shutdown.");
      }

      _shutdown = true;
    }

    private void reportError(string message) {
      _logger.Error(message);
      _logger.Error(System.Environment.StackTrace);
    }
  }  
}

/*
 * Keeps one cached instance per component interface, resolved by name from a shared Unity
 * container, and drives the container's load, start, stop and shutdown. ComponentManager owns the
 * container and a global age counter that it bumps on each load or start. On every GetComponent
 * call, ComponentHome<T> compares its saved age with that counter and re-resolves when they
 * differ, so reconfiguring invalidates every cached instance at once. Stop posts the Stopped event
 * through Synchronizer.Context, and StopAndShutdown relies on that posted event to run Shutdown
 * and release its wait.
 */
using System;
using System.Threading;
using Unity;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
    /// <summary>
    /// Exception for incorrect initialize of component.
    /// </summary>
    [Serializable]
    public sealed class ComponentCreationException : QUAREVIAException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentCreationException"/> class.
        /// </summary>
        /// <param name="className">Name of the class that throws exception.</param>
        /// <param name="message">The message that describes the error.</param>
        public ComponentCreationException(
            string className,
            string message)
            : base(message)
        {
            _className = className;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentCreationException"/> class.
        /// </summary>
        /// <param name="className">Name of the class that throws exception.</param>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public ComponentCreationException(string className,
                                          string message,
                                          Exception innerException)
            : base(message, innerException)
        {
            _className = className;
        }

        public string ClassName
        {
            get { return _className; }
        }
        #region Instance Fields

        private readonly string _className;
        #endregion
    }

    /// <summary>
    /// Component home for simple use of components lifetime.
    /// Manage available components instance into current application domain. 
    /// </summary>
    public abstract class ComponentHome<TComponent> 
        where TComponent : class 
    {
        /// <summary>
        /// Static fields are per closed generic type, so each TComponent gets its own lock, cached
        /// instance and age.
        /// </summary>
        private static readonly object _syncRoot;

        private static readonly string _componentName;

        private static TComponent _componentInstance;
        /// <summary>
        /// Age of the container that the cached instance came from. It starts at COMPONENT_AGE_ZERO
        /// and is compared with ComponentManager.ComponentsAge.
        /// </summary>
        private static int _componentAge;

        /// <summary>
        /// Runs once per TComponent on first use. The name must come from a ComponentName attribute
        /// on TComponent itself, because inherited attributes are not searched. If the attribute is
        /// absent or empty, the throw surfaces as a TypeInitializationException on this and every
        /// later use of ComponentHome&lt;TComponent&gt;.
        /// </summary>
        static ComponentHome()
        {
            _syncRoot = new Object();
            _componentAge = ComponentManager.COMPONENT_AGE_ZERO;
            var currentObjectType = typeof(TComponent);
            if (!currentObjectType.IsDefined(typeof (ComponentNameAttribute), false))
            {
                throw new ComponentCreationException(currentObjectType.ToString(),
                    "Component home class doesn't contains required attribute ComponentName.");                
            }

            _componentName =
                ((ComponentNameAttribute)
                 Attribute.GetCustomAttribute(currentObjectType, typeof (ComponentNameAttribute), false)).Name;

            // The attribute can be present with a null or empty Name, and that case is rejected
            // the same way.
            if (string.IsNullOrEmpty(_componentName))                
            {
                throw new ComponentCreationException(currentObjectType.ToString(),
                    "Component home class doesn't contains required attribute ComponentName.");
            }
        }
        
        /// <summary>
        /// Only checks for a registration of TComponent under the attribute name; nothing is
        /// resolved or cached.
        /// </summary>
        public static bool IsComponentConfigured()
        {
            return ComponentManager.Container.IsRegistered(typeof (TComponent), _componentName);
        }

        /// <summary>
        /// Gets the component.
        /// </summary>
        /// <returns></returns>
        public static TComponent GetComponent()
        {
            lock (_syncRoot)
            {
                // Exchange stores the current age and returns the old one in one step, so a
                // mismatch means the container was reloaded since the last resolve. Example: saved
                // 1, current 2, so Exchange returns 1 and the instance is re-resolved; the next
                // call gets 2 back and reuses the cache. While ComponentsAge is still zero,
                // nothing is resolved and the cached field, null at first, is returned.
                int currentComponentAge = ComponentManager.ComponentsAge;
                if (Interlocked.Exchange(ref _componentAge, currentComponentAge) != currentComponentAge)
                {
                    _componentInstance = ComponentManager.Container.Resolve<TComponent>(_componentName);
                    _componentAge = ComponentManager.ComponentsAge;
                }
                return _componentInstance;
            }
        }

        /// <summary>
        /// Reset instance of component. The instance is resolved again on the next GetComponent call.
        /// </summary>
        internal static void ResetComponent()
        {
            // Only a component that implements IRunnableComponent is stopped, and the cached
            // reference is kept.
            IRunnableComponent runnableComponent = null;
            lock (_syncRoot)
            {
                runnableComponent = _componentInstance as IRunnableComponent;
                // Zero never matches an age of one or more, so after any load the next
                // GetComponent resolves a fresh instance.
                _componentAge = 0;
            }

            // Stop runs after the lock is released, so other threads calling GetComponent are not
            // blocked while the component stops.
            if (runnableComponent != null)
            {
                runnableComponent.Stop();
            }
        }

        /// <summary>
        /// Derived homes only give the generic type a name, since every member is static.
        /// </summary>
        protected ComponentHome()
        {
        }
    }

    /// <summary>
    /// Аggregation class that provides external access to framework subsystems, as well as lifecycle management their.
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    public static class ComponentManager
    {
        public delegate void ResetCallback();

        /// <summary>
        /// The container is created lazily under the lock. It is created again after Shutdown has
        /// nulled it, so a read after Shutdown yields a new, empty container.
        /// </summary>
        internal static IUnityContainer Container
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_unityContainer == null)
                    {
                        _unityContainer = new UnityContainer();
                    }
                    return _unityContainer;
                } 
            }
        }

        public static bool IsStarted
        {
            get
            {
                lock (_syncRoot)
                {
                    return _unityContainer != null && _isStarted;
                }
            }
        }

        /// <summary>
        /// Not raised synchronously: Stop posts the handlers to Synchronizer.Context.
        /// </summary>
        public static event Action Stopped;

        /// <summary>
        /// Resolves the unnamed registration of T, unlike ComponentHome, which resolves by
        /// attribute name.
        /// </summary>
        public static T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        /// <summary>
        /// Initializes the framework and configures all subsystems from the default configuration file.
        /// </summary>
        public static void LoadDefault()
        {
            LoadConfiguration(System.IO.Path.Combine(Config.Configuration.GetAssemblyPath(), Config.Configuration.XmlConfigurationFileName));
        }

        /// <summary>
        /// Initializes the framework and configures all subsystems from the given configuration file.
        /// </summary>
        public static void LoadConfiguration(string configurationFile)
        {
            // An empty path or an already started manager makes the call a no-op. On failure the
            // flag is cleared and the exception rethrown, so a later call can try again.
            if (string.IsNullOrEmpty(configurationFile))
                return;
            if (IsStarted)
                return;

            try
            {
                // Bumped before configuring, so every ComponentHome re-resolves from the new
                // registrations on its next call.
                Interlocked.Increment(ref _componentsAge);
                lock (_syncRoot)
                {
                    // Opens the given file as a mapped exe configuration, not the application's
                    // own config, and reads the Unity section from it.
                    var section =
                        System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                            new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = configurationFile },
                            System.Configuration.ConfigurationUserLevel.None)
                            .GetSection(Microsoft.Practices.Unity.Configuration.UnityConfigurationSection.SectionName)
                              as Microsoft.Practices.Unity.Configuration.UnityConfigurationSection;

                    if (section == null)
                        throw new System.Configuration.ConfigurationErrorsException(
                                                    "No '" + Microsoft.Practices.Unity.Configuration.UnityConfigurationSection.SectionName + "' section found");

                    section.Configure(Container);

                    // The file must register ILogger under the name Logger; otherwise Resolve
                    // throws and loading is aborted.
                    var logger = Container.Resolve<Logger.ILogger>("Logger");
                    logger.Info("Component manager has been configured.");

                    Container.RegisterInstance<IFrameworkLifecycle>("FrameworkLifecycle",
                                                                   new FrameworkLifecycleImpl(logger));

                    // GetComponent looks the lifecycle up by the name on IFrameworkLifecycle's
                    // ComponentName attribute, so that name must be FrameworkLifecycle. It takes
                    // the container lock again on this thread, which Monitor allows.
                    _frameworkLifecycle = (FrameworkLifecycleImpl)ComponentHome<IFrameworkLifecycle>.GetComponent();
                }

                // Components start outside the lock, so a slow Start does not hold the manager's
                // lock.
                StartRunnableComponents();
            }
            catch (Exception)
            {
                _isStarted = false;
                throw;
            }
            _isStarted = true;
        }

        /// <summary>
        /// Follows the same sequence as LoadConfiguration without reading a file, so the container
        /// must already hold the Logger registration.
        /// </summary>
        internal static void StartComponentManager()
        {
            if (IsStarted)
                return;

            try
            {
                Interlocked.Increment(ref _componentsAge);
                lock (_syncRoot)
                {
                    var logger = Container.Resolve<Logger.ILogger>("Logger");
                    logger.Info("Component manager has been configured.");

                    Container.RegisterInstance<IFrameworkLifecycle>("FrameworkLifecycle",
                                                                   new FrameworkLifecycleImpl(logger));

                    _frameworkLifecycle = (FrameworkLifecycleImpl)ComponentHome<IFrameworkLifecycle>.GetComponent();
                }

                StartRunnableComponents();
            }
            catch (Exception)
            {
                _isStarted = false;
                throw;
            }
            _isStarted = true;
        }


        public static void StartRunnableComponents()
        {
            // Calling this again starts the resolved components again, because nothing here
            // records which ones were started.
            foreach (IRunnableComponent component in Container.ResolveAll<IRunnableComponent>())
            {
                component.Start();
            }
        }
        
        /// <summary>
        /// Stops all components and release resources.
        /// </summary>
        public static void Stop()
        {
            // The flag is cleared first, so IsStarted reports false while components stop.
            // _frameworkLifecycle is set only by LoadConfiguration or StartComponentManager.
            lock (_syncRoot)
            {
                _isStarted = false;
                _frameworkLifecycle.Stop();

                foreach (IRunnableComponent runnable in Container.ResolveAll<IRunnableComponent>())
                {
                    runnable.Stop();
                }
            }

            ComponentHome<ILogger>.GetComponent().Debug("All components were stopped.");
            // Delegates are immutable, so the local holds the subscriber list as it stands here
            // even if handlers unsubscribe later.
            Action handler = Stopped;
            if (handler != null)
            {
                ComponentHome<ILogger>.GetComponent().Debug("There is handler for Stopped.");
                Synchronizer.Context.Post(arg =>
                                              {
                                                  handler();
                                              },
                                          null);
            }
            else
            {
                ComponentHome<ILogger>.GetComponent().Debug("There is no handler for Stopped.");
            }
        }

        /// <summary>
        /// Disposes and drops the container; the next Container read builds a fresh one, and
        /// IsStarted reads false.
        /// </summary>
        public static void Shutdown()
        {
            _frameworkLifecycle.Shutdown();
            _unityContainer.Dispose();
            _unityContainer = null;
        }

        internal static int ComponentsAge
        {
            get
            {
                return _componentsAge;
            }
        }

        internal static void ResetManager(string configurationFile)
        {
            if (IsStarted)
            {
                StopAndShutdown();
            }

            LoadConfiguration(configurationFile);
        }

        internal static void StopAndShutdown()
        {
            // A plain SynchronizationContext posts to the thread pool, so the Stopped callback can
            // run while this thread blocks below.
            Synchronizer.Context = new SynchronizationContext();
            Stopped += processStopped;
            Stop();
            // Waits up to five seconds for processStopped to signal. If no signal comes, the
            // method returns anyway and the WaitOne result is ignored.
            _stopEventSync.WaitOne(5000);
        }

        private static void processStopped()
        {
            // Unsubscribes first, so repeated StopAndShutdown calls do not stack handlers.
            Stopped -= processStopped;
            Shutdown();
            _stopEventSync.Set();
        }

        #region Constant and Static Fields

        internal const int COMPONENT_AGE_ZERO = 0;
        private static readonly object _syncRoot = new Object();

        private static UnityContainer _unityContainer;

        private static readonly System.Threading.AutoResetEvent _stopEventSync = new System.Threading.AutoResetEvent(false);

        private static FrameworkLifecycleImpl _frameworkLifecycle;
        private static bool _isStarted;
        private static int _componentsAge = COMPONENT_AGE_ZERO;
        #endregion
    }
}

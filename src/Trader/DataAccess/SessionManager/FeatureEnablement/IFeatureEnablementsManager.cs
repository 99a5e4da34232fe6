/*
 * Declares a component contract that exposes per-session feature flags and enablement objects,
 * filled by an asynchronous Initialize call and signalled through a data-complete flag and its
 * change event.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement
{
    [ComponentName("FeatureEnablementsManager")]
    public interface IFeatureEnablementsManager
    {
        event Action DataCompleteChanged;

        bool DataComplete { get; }
        bool IsSimpleModeEnabled { get; }
        bool IsSMARTEnabled { get; }
        bool IsOCOEnabled { get; }
        TCAEnablements TCAEnablements { get; }
        RTDEnablements RtdEnablements { get; }
        string NewsEnablements { get; }

        /// <summary>
        /// Completion is reported through the callback's Exception argument rather than through a
        /// return value.
        /// </summary>
        void Initialize(string sessionId, string sessionToken, int locationId,
                        Action<Exception> processInitializeFinished);
    }
}

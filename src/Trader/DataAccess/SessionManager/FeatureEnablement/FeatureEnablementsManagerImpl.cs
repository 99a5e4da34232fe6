/*
 * Fetches the session's feature enablements from the web service and turns them into flags, a COM
 * API DOM limit, an RTD setting and a news bit string. Initialize clears DataComplete and starts
 * the asynchronous request. Its callback applies the result and then passes any exception to the
 * caller. Only a non-null result sets DataComplete and raises DataCompleteChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService;
using Unity;

namespace QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement
{
    internal sealed class FeatureEnablementsManagerImpl : IFeatureEnablementsManager
    {
        /// <summary>
        /// Id and group pairs; a feature counts as enabled when an entry with both values is
        /// present.
        /// </summary>
        private const int SIMPLE_MODE_ENABLEMENT_ID = 3;
        private const int SIMPLE_MODE_ENABLEMENT_GROUP_ID = 2;
        private const int SMART_ENABLEMENT_ID = 1;
        private const int SMART_ENABLEMENT_GROUP_ID = 1;
        private const int COM_API_ENABLEMENT_GROUP_ID = 4;
        private const int COM_API_ENABLEMENT_3_DOM_ID = 33;
        private const int COM_API_ENABLEMENT_10_DOM_ID = 34;
        private const int OCO_ENABLEMENT_ID = 2;
        private const int OCO_ENABLEMENT_GROUP_ID = 1;
        private const int RTD_ENABLEMENT_GROUP_ID = 5;
        private const int RTD_ENABLEMENT_ID = 36;

        /// <summary>
        /// News entries are picked by InfoGroup alone; bits from the high group are shifted up by
        /// 32.
        /// </summary>
        private const int NEWS_INFO_GROUP_HIGH = 10;
        private const int NEWS_INFO_GROUP_LOW = 26;
        private const int NEWS_HIGH_BIT_OFFSET = 32;

        private readonly ILogger _logger;

        [InjectionConstructor]
        public FeatureEnablementsManagerImpl([Dependency("Logger")] ILogger logger)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            _logger = logger;
            // Set only here; setEnablement never resets them, so they keep any earlier value when
            // no matching entry arrives.
            RtdEnablements = RTDEnablements.None;
            TCAEnablements = TCAEnablements.None;
        }

        public event Action DataCompleteChanged;

        public bool DataComplete { get; private set; }

        void IFeatureEnablementsManager.Initialize(string sessionId, string sessionToken, int locationId, Action<Exception> processInitializeFinished)
        {
            DataComplete = false;
            // setEnablement runs before processInitializeFinished, so the properties are already
            // updated when the caller learns the outcome.
            ComponentHome<ISCWebService>.GetComponent().GetFeatureEnablementsAsync(
                sessionId,
                sessionToken,
                locationId,
                (enablements, ex) =>
                {
                    setEnablement(enablements);
                    processInitializeFinished(ex);
                });
        }

        private void setEnablement(TraderFeatureEnablement[] featureEnablements)
        {
            // A null array leaves every value and DataComplete untouched and raises no event,
            // while the caller is still notified.
            if (featureEnablements == null)
            {
                return;
            }

            NewsEnablements = createNewsEnablements(featureEnablements);
            IsSimpleModeEnabled = isFeatureEnabled(featureEnablements, SIMPLE_MODE_ENABLEMENT_ID, SIMPLE_MODE_ENABLEMENT_GROUP_ID);
            IsSMARTEnabled = isFeatureEnabled(featureEnablements, SMART_ENABLEMENT_ID, SMART_ENABLEMENT_GROUP_ID);
            IsOCOEnabled = isFeatureEnabled(featureEnablements, OCO_ENABLEMENT_ID, OCO_ENABLEMENT_GROUP_ID);

            // The brand flag wins outright; otherwise 3-DOM is tested before 10-DOM, so both
            // entries give Limit3Dom, and neither leaves the value as it was.
            if (BrandInfo.IsCQGLABSSpecial)
            {
                TCAEnablements = TCAEnablements.Limit10Dom;
                _logger.Info("This is a special version for CQGLABS. API is allowed.");
            }
            else if (isFeatureEnabled(featureEnablements, COM_API_ENABLEMENT_3_DOM_ID, COM_API_ENABLEMENT_GROUP_ID))
            {
                TCAEnablements = TCAEnablements.Limit3Dom;
            }
            else if (isFeatureEnabled(featureEnablements, COM_API_ENABLEMENT_10_DOM_ID, COM_API_ENABLEMENT_GROUP_ID))
            {
                TCAEnablements = TCAEnablements.Limit10Dom;
            }

            if (isFeatureEnabled(featureEnablements, RTD_ENABLEMENT_ID, RTD_ENABLEMENT_GROUP_ID))
            {
                RtdEnablements = RTDEnablements.RtdEnabled;
            }

            _logger.Info(string.Format(
                "Feature enablements: Simple mode = {0}, SMART orders = {1}, OCO orders = {2}, COM API = {3}, RTD = {4}",
                IsSimpleModeEnabled, IsSMARTEnabled, IsOCOEnabled, TCAEnablements, RtdEnablements));

            if (IsSimpleModeEnabled)
            {
                _logger.Info("Simple Mode is activated. Only Top of The Book will be available for subscription.");
            }

            // Set only after every property is assigned, so handlers see the full result.
            DataComplete = true;
            onDataCompleteChanged();
        }

        public bool IsSimpleModeEnabled { get; private set; }

        public bool IsSMARTEnabled { get; private set; }

        public bool IsOCOEnabled { get; private set; }

        public TCAEnablements TCAEnablements { get; private set; }

        public RTDEnablements RtdEnablements { get; private set; }

        public string NewsEnablements { get; private set; }

        private string createNewsEnablements(IEnumerable<TraderFeatureEnablement> featureEnablements)
        {
            List<string> newsNames = new List<string>();
            StringBuilder newsBits = new StringBuilder();

            // Example: entries (InfoGroup 10, InfoBit 3) and (InfoGroup 26, InfoBit 5) give " 35
            // 5"; each number carries a leading space, and no news entries give an empty string.
            foreach (TraderFeatureEnablement enablement in featureEnablements)
            {
                switch (enablement.InfoGroup)
                {
                    case NEWS_INFO_GROUP_HIGH:
                        newsBits.AppendFormat(" {0}", enablement.InfoBit + NEWS_HIGH_BIT_OFFSET);
                        newsNames.Add(enablement.Name);
                        break;
                    case NEWS_INFO_GROUP_LOW:
                        newsBits.AppendFormat(" {0}", enablement.InfoBit);
                        newsNames.Add(enablement.Name);
                        break;
                }
            }

            // Names are only logged; the returned string holds bit numbers.
            _logger.Info(string.Format("Feature enablements - News: {0}",
                newsNames.Count > 0 ? string.Join(", ", newsNames.ToArray()) : "None"));

            return newsBits.ToString();
        }

        private static bool isFeatureEnabled(IEnumerable<TraderFeatureEnablement> featureEnablements, int id, int groupId)
        {
            // Linear scan; duplicate entries change nothing.
            return featureEnablements.Any(enablement => enablement.Id == id && enablement.GroupId == groupId);
        }

        private void onDataCompleteChanged()
        {
            // The handler is copied to a local so the null check and the call see the same
            // delegate.
            Action handler = DataCompleteChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }
}

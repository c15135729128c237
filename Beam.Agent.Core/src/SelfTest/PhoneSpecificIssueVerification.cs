/*
 * Self-test item that reports the phone as partly compatible when its brand, or any installed
 * package, matches a small fixed lookup table. StartTest starts the check on a thread-pool task
 * and returns the base class's completion task, which is resolved only when the check calls
 * SetCompleted. Each table maps a lowercase match key to an anchor string, and the anchor of a
 * match is stored in Anchor, with a brand match taking precedence over an app match.
 * GetSerializedResult reports the pass flags plus which kind of match was found, as
 * "phone.brand.*" pairs.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Beam.Agent.Core.Properties;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.SelfTest
{
    public class PhoneSpecificIssueVerification : TestItem
    {
        private readonly IPhoneBrandProvider _phoneBrandProvider;
        private readonly Dictionary<string, string> _knownBrands; 
        private readonly Dictionary<string, string> _knownApps; 
        /// <summary>
        /// Volatile because the check writes these flags on a pool thread while GetSerializedResult
        /// may read them from another thread.
        /// </summary>
        private volatile bool _knownBrandDetected;
        private volatile bool _knownAppDetected;
        /// <summary>
        /// Never cleared by a rerun, so a run that finds no match keeps whatever anchor an earlier
        /// run or the setter left.
        /// </summary>
        private string _anchor;

        public PhoneSpecificIssueVerification(ILogger logger, IPhoneBrandProvider phoneBrandProvider, IMainThreadDispatcher dispatcher) : base(logger, dispatcher)
        {
            _knownBrands = new Dictionary<string, string>();
            _knownBrands.Add("huawei", "huawei");
            _knownBrands.Add("asus", "asus");
            _knownBrands.Add("xiaomi", "xiaomi");

            _knownApps =new Dictionary<string, string>();
            _knownApps.Add("com.cleanmaster.mguard", "clean-master");

            _phoneBrandProvider = phoneBrandProvider;
        }

        public override string Caption => Resources.SelfTestPhoneBrandMessage;
        public override string Anchor
        {
            get
            {
                return _anchor;
            }
            set
            {
                _anchor = value;
            }
        }
        public override int CancelInterval => 20000;
        protected override string Tag => nameof(PhoneSpecificIssueVerification);

        public override List<KeyValuePair<string, string>> GetSerializedResult()
        {
            var result = new List<KeyValuePair<string, string>>();
            // bool.ToString yields "True" or "False"; the metrics collector lowercases these.
            result.Add(new KeyValuePair<string, string>("phone.brand.passed", Passed.ToString()));
            result.Add(new KeyValuePair<string, string>("phone.brand.partlypassed", PartlyPassed.ToString()));
            result.Add(new KeyValuePair<string, string>("phone.brand.knownbrand", _knownBrandDetected.ToString()));
            result.Add(new KeyValuePair<string, string>("phone.brand.knownapp", _knownAppDetected.ToString()));

            return result;
        }

        protected override Task StartTest(CancellationToken token)
        {
            // The task returned by CheckPhoneBrand is not awaited; its failures only go to the
            // log, and the returned task completes when CheckPhoneBrand calls SetCompleted.
            CheckPhoneBrand(token).ContinueWithErrorHandling(Tag + " -> Unexpected error when checking phone brand", Logger);
            return TestCompletionSource.Task;
        }

        protected virtual Task CheckPhoneBrand(CancellationToken token)
        {
            // Passing the token to Task.Run means the body never runs if cancellation is requested
            // before the task starts.
            return Task.Run(() =>
            {
                Logger.Info(Tag + " -> Start phone brand verification");

                //Reset the values in case of cancellation and restart
                _knownBrandDetected = false;
                _knownAppDetected = false;

                string brandAnchor;
                // The brand is lowercased before lookup, so "HUAWEI" matches the "huawei" key; on
                // a miss TryGetValue leaves brandAnchor null.
                if (_knownBrands.TryGetValue(_phoneBrandProvider.BrandName.ToLower(), out brandAnchor))
                {
                    Logger.Info(Tag + " -> This brand has some known issues. Phone is partly compatible!");
                    _knownBrandDetected = true;
                }

                //On some phones (eg callisto, geeksphone) getInstalledPackages returns NULL - ignore that case
                Logger.Info(Tag + " -> Brand is supported. Start verification for specific applications.");
                var packages = _phoneBrandProvider.GetInstalledPackages();
                string appAnchor = null;
                if (packages != null)
                {
                    foreach (var pckName in packages)
                    {
                        // TryGetValue sets appAnchor to null on each miss, so after the loop it is
                        // non-null only when a match caused the break; only the first matching
                        // package counts.
                        if (pckName != null && _knownApps.TryGetValue(pckName.ToLower(), out appAnchor))
                        {
                            Logger.Info(Tag + " -> Found '" + pckName.ToLower() + "' application. Phone is partly compatible!");
                            _knownAppDetected = true;
                            break;
                        }
                    }
                }

                // Brand wins over app: a xiaomi phone that also has the listed package gets the
                // anchor "xiaomi"; with neither match _anchor is left unchanged.
                if (!string.IsNullOrEmpty(brandAnchor))
                    _anchor = brandAnchor;
                else if (!string.IsNullOrEmpty(appAnchor))
                    _anchor = appAnchor;

                // Either kind of match is enough for the partly-passed outcome; only a phone with
                // neither match passes outright.
                if (_knownBrandDetected || _knownAppDetected)
                {
                    //Partly passed
                    SetCompleted(false, true);
                    return;
                }

                Logger.Info(Tag + " -> No known issues detected. Phone is compatible.");
                SetCompleted(true, false);
            }, token);
        }

    }
}

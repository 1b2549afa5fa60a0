// Stands in for Plugin.Fingerprint's CrossFingerprint: a phone with no fingerprint sensor unless
// a test sets SensorAvailable, then the answer the test set in Answer.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        private static readonly IFingerprint _current = new FingerprintImpl();

        public static IFingerprint Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Set by a test: the phone has a sensor with an enrolled finger. False by default.
        /// </summary>
        public static bool SensorAvailable { get; set; }

        /// <summary>
        /// Set by a test: how the user answers the sensor when there is one. Succeeded by default.
        /// </summary>
        public static FingerprintAuthenticationResultStatus Answer { get; set; } = FingerprintAuthenticationResultStatus.Succeeded;

        /// <summary>
        /// The Android half: how the plug-in finds the activity to show its dialog over.
        /// </summary>
        public static Func<object> CurrentActivityResolver { get; private set; }

        /// <summary>
        /// The Android half: the dialog fragment type shown while waiting for a finger.
        /// </summary>
        public static Type DialogFragmentType { get; private set; }

        public static void SetCurrentActivityResolver(Func<object> resolver)
        {
            CurrentActivityResolver = resolver;
        }

        public static void SetDialogFragmentType<TFragment>()
        {
            DialogFragmentType = typeof(TFragment);
        }

        private class FingerprintImpl : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
            {
                return Task.FromResult(SensorAvailable);
            }

            public Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason, CancellationToken cancellationToken = default(CancellationToken))
            {
                var result = new FingerprintAuthenticationResult();
                if (!SensorAvailable)
                {
                    result.Status = FingerprintAuthenticationResultStatus.NotAvailable;
                    result.ErrorMessage = "This phone has no fingerprint sensor.";
                }
                else
                {
                    Console.WriteLine("[fingerprint] " + reason + " -> " + Answer);
                    result.Status = Answer;
                }
                return Task.FromResult(result);
            }
        }
    }
}

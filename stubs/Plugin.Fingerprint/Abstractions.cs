// Stands in for Plugin.Fingerprint.Abstractions: the sensor's interface and its result.
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        /// <summary>
        /// True when the phone has a fingerprint sensor with an enrolled finger.
        /// </summary>
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);

        /// <summary>
        /// Asks the user for a finger, showing reason; NotAvailable when there is no sensor.
        /// </summary>
        Task<FingerprintAuthenticationResult> AuthenticateAsync(string reason, CancellationToken cancellationToken = default(CancellationToken));
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        Failed,
        Canceled,
        NotAvailable
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated
        {
            get { return Status == FingerprintAuthenticationResultStatus.Succeeded; }
        }

        public FingerprintAuthenticationResultStatus Status { get; set; }

        public string ErrorMessage { get; set; }
    }
}

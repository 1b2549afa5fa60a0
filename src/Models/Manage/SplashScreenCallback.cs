/*
 * Carries an action plus flags for fingerprint use and for going back.
 */
using System;

namespace BrivoNex.Models.Manage
{
    public class SplashScreenCallback
    {
        public Action Callback { get; set; }
        public bool AllowFingerprint { get; set; }
        public bool Back { get; set; }
    }
}

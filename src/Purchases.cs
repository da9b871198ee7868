/*
 * Holds whether the pack is owned, asking the store once on the first Initialize call; later
 * refreshes need a direct PollLicenseInfo call.
 */
namespace SequencerAndroid
{
    internal static class Purchases
    {
        #region Properties

        public static bool ProPack
        {
            get { return _proPack; }
        }

        public static string ProPackKey
        {
            get { return _proPackKey; }
        }

        #endregion

        #region Member Variables

        private static bool _initialized = false;
        private static bool _proPack = false;
        /// <summary>
        /// Both the store query and the public key property use this key.
        /// </summary>
        private static string _proPackKey = "ProPack";

        #endregion

        public static void Initialize()
        {
            // Repeat calls do nothing, so the owned flag is not refreshed here.
            if (!_initialized)
            {
                // license information
                PollLicenseInfo();

                // set to initialized
                _initialized = true;
            }
        }

        /// <summary>
        /// Asks the store whether the pack is owned.
        /// </summary>
        public static void PollLicenseInfo()
        {
            _proPack = Store.BillingService.IsOwned(_proPackKey);
        }


    }
}

// Stand-in for the app store's billing service, which answers whether the user owns an in-app
// item. It always answers unpaid; only a test's own call to MarkOwnedForTest changes that.
using System.Collections.Generic;

namespace Store
{
    public static class BillingService
    {
        static readonly HashSet<string> _ownedForTest = new HashSet<string>();

        public static bool IsOwned(string itemKey)
        {
            lock (_ownedForTest) { return _ownedForTest.Contains(itemKey); }
        }

        /// <summary>For tests only: makes the store answer that the item is owned.</summary>
        public static void MarkOwnedForTest(string itemKey)
        {
            lock (_ownedForTest) { _ownedForTest.Add(itemKey); }
        }
    }
}

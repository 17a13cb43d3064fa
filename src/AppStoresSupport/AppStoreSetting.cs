/*
 * Serializable app store settings: ID and key default to empty, plus a test-mode flag.
 */
using System;

namespace AppStoresSupport
{
    [Serializable]
    public class AppStoreSetting
    {
        public string AppID = string.Empty;

        public string AppKey = string.Empty;

        public bool IsTestMode;
    }
}

// Stand-in for the sign-in service, which is not part of this product: an account is accepted when its
// token is the one the server settings' Accounts give it.
using System.Collections.Generic;

namespace SyncLib.Server
{
    public static class SignInService
    {
        private static Dictionary<string, string> _Accounts = new Dictionary<string, string>();

        public static void SetAccounts(Dictionary<string, string> pAccounts)
        {
            _Accounts = new Dictionary<string, string>(pAccounts ?? new Dictionary<string, string>());
        }

        public static bool Validate(string pAccountName, string pToken)
        {
            return pAccountName != null && pToken != null
                && _Accounts.TryGetValue(pAccountName, out string token) && token == pToken;
        }
    }
}

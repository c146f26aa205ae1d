/*
 * Signals a lost connection; FetchAsync maps it to the NoInternetConnection status.
 */
using System;

namespace SeltaVo.Model.GlobalAccounts
{
    public class InternetConnectivityException : Exception
    {
        public InternetConnectivityException() : base("No internet connection available")
        {

        }
    }
}

using System;
using System.Net.NetworkInformation;

namespace VoiceAssistant.Shared
{
    public static class NetworkHelper
    {
        /// <summary>
        /// Tells whether a network connection is up. Returns 0, or a negative error code where it can't tell.
        /// </summary>
        public static int GetIsConnectedToInternet(out bool isConnected)
        {
            try
            {
                isConnected = NetworkInterface.GetIsNetworkAvailable();
                return 0;
            }
            catch (Exception ex)
            {
                isConnected = false;
                return ex.HResult < 0 ? ex.HResult : -1;
            }
        }
    }
}

using Xamarin.Essentials;

namespace Launchpad.GALVADOR.Code
{
    class NetworkAccess
    {
        /// <summary>
        /// Overwritten by every InternetConnected call, so it reflects only the latest check.
        /// </summary>
        public static string StatusMessage;

        /// <summary>
        /// Test for internet connection and give a message to user asking for connection
        /// </summary>
        public static bool InternetConnected()
        {
            var retVal = true;

            // Only full Internet access counts; any other access level returns false.
            if (Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                StatusMessage = "Connected to the internet.";
            }
            else
            {
                StatusMessage = "A connection to the internet is required.";
                retVal = false;
            }

            return retVal;
        }


    }
}

/*
 * Result of checking a favorite entry: OK, or which part is invalid, the IP address or the port.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Widget;
using Java.IO;

namespace HMI.Utils
{
    public enum AddFavoriteParsingCode
    {
        OK,
        INVALID_IPADDRESS,
        INVALID_PORT
    };
}

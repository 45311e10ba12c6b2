// Stand-in, not the real service: the token-conversion service's routes (see StandInServer.cs).
using System;
using System.Net;

namespace EPaymentsStandIn
{
    public partial class StandInServer
    {
        private static bool IsBlobUpload(string path)
        {
            return path.StartsWith("blob/", StringComparison.OrdinalIgnoreCase);
        }

        private Reply HandleBlob(string method, string path, string body)
        {
            return null;
        }

        private Reply HandleConversion(string method, string path, HttpListenerRequest request, string body)
        {
            return null;
        }
    }
}

// Stand-in, not the real service: the payments web API's routes (see StandInServer.cs).
using System.Net;

namespace EPaymentsStandIn
{
    public partial class StandInServer
    {
        private Reply HandlePayments(string method, string path, HttpListenerRequest request, string body)
        {
            return null;
        }
    }
}

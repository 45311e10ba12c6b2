using System;
using EPaymentsStandIn;
using Xunit;

namespace EPayments.Tests
{
    /// <summary>
    /// The stand-in on its fixed port, started once for every test class in the "StandIn" collection,
    /// so that those classes do not run in parallel.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public const string Prefix = StandInServer.DefaultPrefix;
        public const string User = "tester";
        public const string Password = "secret";

        private readonly StandInServer server = new StandInServer(Prefix, User, Password);

        public StandInFixture()
        {
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}

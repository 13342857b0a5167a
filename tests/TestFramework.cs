using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("Gartelix.Tests.TestFramework", "Gartelix.Tests")]

namespace Gartelix.Tests
{
    /// <summary>
    /// xunit's framework with one setting made before any test runs: under Mono, the first use of
    /// System.Web's HttpUtility (the online service's sign-in signs its requests with it) in the
    /// tests' AppDomain loads ASP.NET's configuration system, after which the appSettings of the
    /// tests' App.config read as missing. With the encoder set, HttpUtility leaves it alone.
    /// </summary>
    public class TestFramework : XunitTestFramework
    {
        public TestFramework(IMessageSink messageSink) : base(messageSink)
        {
            System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
        }
    }
}

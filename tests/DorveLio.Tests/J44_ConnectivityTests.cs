/*
 * Starts the service program and checks one JSON GET operation and one SOAP operation over HTTP.
 */
using Xunit;

namespace DorveLio.Tests
{
    public class J44_ConnectivityTests
    {
        [Fact]
        public void StartProgramAnswersTheTestEndpointsOverHttp()
        {
            using (new StartProgram())
            {
                Assert.Equal("\"测试\"", StartProgram.Get("Test"));
                Assert.Contains("<GetTestResult>bid:53</GetTestResult>", StartProgram.Call("GetTest", "<FBillID>53</FBillID>"));
            }
        }
    }
}

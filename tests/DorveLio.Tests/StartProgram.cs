/*
 * Runs the built service executable under mono as a child process and offers helpers that call its
 * JSON endpoint by GET and its SOAP endpoint with a hand-built envelope. The constructor blocks
 * until the program has written two console lines, so requests can follow construction directly.
 * Dispose kills the process and waits for it to exit, which is why callers wrap it in using.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace DorveLio.Tests
{
    /// <summary>
    /// The start program (002_DorveLioWCFService's exe, as built) run the way users run it: mono, its own App.config,
    /// SOAP on http://127.0.0.1:8080/DorveLioCRMService.svc and JSON on http://127.0.0.1:8080/api/crm/CRMApi.svc.
    /// </summary>
    public sealed class StartProgram : IDisposable
    {
        public const string Soap = "http://127.0.0.1:8080/DorveLioCRMService.svc";
        public const string Api = "http://127.0.0.1:8080/api/crm/CRMApi.svc/";
        readonly Process process;

        public StartProgram()
        {
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../../002_DorveLioWCFService/bin/Debug/net48/DorveLio.WCFService.exe"));
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            });
            // Each ReadLine blocks until the program prints a line; without them, requests could
            // be sent before startup gets that far.
            process.StandardOutput.ReadLine();
            process.StandardOutput.ReadLine();
        }

        public static string Get(string operationAndQuery)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return client.DownloadString(Api + operationAndQuery);
        }

        public static string Call(string operation, string parameters)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                // The quoted action is the contract namespace plus the operation name, and it must
                // agree with the body element built below.
                client.Headers["SOAPAction"] = "\"http://tempuri.org/IDorveLioCRMService/" + operation + "\"";
                return client.UploadString(Soap, "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><"
                    + operation + " xmlns=\"http://tempuri.org/\">" + parameters + "</" + operation + "></s:Body></s:Envelope>");
            }
        }

        /// <summary>What the program writes on its console (e.g. the SMS stand-in's codes).</summary>
        public StreamReader Output => process.StandardOutput;

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}

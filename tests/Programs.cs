/*
 * Helpers that the test classes share: running a build program under Mono, sending HTTP requests
 * and reducing each answer to "status body", registering a run and polling the read model, and
 * capturing console output. The assembly attribute turns off parallel tests, because the server
 * tests share one port and one database, and Console.SetOut swaps a writer for the whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Programs
    {
        /// <summary>
        /// Runs a program of the build folder under Mono and returns its output and exit code.
        /// </summary>
        public static (string Output, int ExitCode) Mono(string arguments)
        {
            // Redirecting output needs UseShellExecute false. The build folder as working
            // directory lets relative names such as "Example.dll" resolve.
            var start = new ProcessStartInfo("mono", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so the child can't block on a full
                // pipe while the test waits for it to exit.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (output, process.ExitCode);
            }
        }

        /// <summary>
        /// Answers with the status code and the body, as in "200 {...}".
        /// </summary>
        public static string Http(HttpMethod method, string url, string json = null)
        {
            using (var client = new HttpClient())
            {
                // With no json the request has no body, as for the GETs.
                var request = new HttpRequestMessage(method, url) { Content = json == null ? null : new StringContent(json, Encoding.UTF8, "application/json") };
                // Blocking on Result wraps a failed connection in AggregateException, and
                // ServiceTests depends on that.
                var response = client.SendAsync(request).Result;
                return (int)response.StatusCode + " " + response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// Registers a run with a test of each of three results, and returns the read model's test
        /// items, as "name:result", once the pipeline has written them.
        /// </summary>
        public static string[] RegisterRunAndRead(string serverUrl)
        {
            Assert.Equal("200 {\"Success\":true}", Http(HttpMethod.Post, serverUrl + "/commands/RegisterTestRunResult", RunJson));
            // Polls up to 100 times at 100 ms, about ten seconds, because the pipeline writes the
            // read model after the command has answered.
            for (var wait = 0; wait < 100; wait++)
            {
                // Substring(4) drops the three-digit status and its space, as in "200 ". Each item
                // of the "d" array becomes, for example, "Calc.Add:0".
                var items = JObject.Parse(Http(HttpMethod.Get, serverUrl + "/read/TestItems").Substring(4))["d"].Select(i => i["Name"] + ":" + i["Result"]).ToArray();
                if (items.Length > 0)
                {
                    return items;
                }
                Thread.Sleep(100);
            }
            // An empty array means the items never showed up, and the caller's assertion then
            // fails.
            return new string[0];
        }

        /// <summary>
        /// Three items, one Succeeded, one Failed and one Ignored.
        /// </summary>
        public const string RunJson = "{\"ProjectId\":\"6f1c3a52-8d1e-4c57-9a43-2d4b0c7e9f11\",\"TestItems\":[{\"Name\":\"Calc.Add\",\"Result\":\"Succeeded\"},"
                                      + "{\"Name\":\"Calc.Divide\",\"Result\":\"Failed\"},{\"Name\":\"Calc.Power\",\"Result\":\"Ignored\"}]}";

        /// <summary>
        /// Captures only Console.Out, not standard error.
        /// </summary>
        public static string Console(Action action)
        {
            var original = System.Console.Out;
            var output = new StringWriter();
            System.Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a throwing action can't leave later tests writing into
                // this writer.
                System.Console.SetOut(original);
            }
            return output.ToString();
        }
    }
}

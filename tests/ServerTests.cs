/*
 * Runs against a live server on localhost:6366 and its MySQL database. Each test first resets the
 * database, then opens a ServerHost in a using block and closes it again. It posts commands and
 * reads through the Programs helpers, and checks stored rows directly with ReadModelDbContext. A
 * StringWriter passed to ServerHost collects the trace when a test checks it.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TechTalk.SpecRun.Server;
using TechTalk.SpecRun.Server.Model.ReadModel;
using Xunit;

namespace Tests
{
    public class ServerTests
    {
        private const string ServerUrl = "http://localhost:6366";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts on a freshly reset
        /// database. That includes the test that runs after the one that drops Events.
        /// </summary>
        public ServerTests()
        {
            DatabaseInitializer.InitDatabase();
        }

        [Fact]
        public void InitDatabase_recreates_the_read_model_with_the_event_store_tables()
        {
            using (var server = new ServerHost(ServerUrl, null))
            {
                // Fills the read model and the event store, so the second reset has rows to
                // remove.
                Programs.RegisterRunAndRead(ServerUrl);
                server.Close();
            }

            DatabaseInitializer.InitDatabase();

            using (var dbContext = new ReadModelDbContext())
            {
                Assert.Empty(dbContext.TestItems);
                // The two counts are added in one query, so 0 means both the Events and
                // PipelineState tables are empty.
                Assert.Equal(0, dbContext.Database.SqlQuery<long>("SELECT (SELECT COUNT(*) FROM Events) + (SELECT COUNT(*) FROM PipelineState)").Single());
            }
        }

        [Fact]
        public void Program_without_an_action_lists_the_actions()
        {
            // "Stop" is not one of the listed actions, so the program answers with the list of
            // actions.
            Assert.Equal("Actions:\n  Start: Starts the SpecRun server\n  InitDatabase: Creates or resets the SpecRun server database\n",
                         Programs.Mono("TechTalk.SpecRun.Server.exe Stop").Output);
        }

        [Fact]
        public void Registered_run_is_traced_stored_and_read_from_the_read_model()
        {
            var trace = new StringWriter();
            using (var server = new ServerHost(ServerUrl, trace))
            {
                // Results come back as numbers: Succeeded 0, Failed 1, Ignored 3.
                Assert.Equal(new[] { "Calc.Add:0", "Calc.Divide:1", "Calc.Power:3" }, Programs.RegisterRunAndRead(ServerUrl));
                // The trace line gives the project, the item count and the count for each result.
                Assert.Contains("RegisterTestRunResult(ProjectId:6f1c3a52-8d1e-4c57-9a43-2d4b0c7e9f11;TestItems:3;Succeeded:1;Failed:1;Ignored:1", trace.ToString());
                Assert.Equal("200 {\"d\":{\"EntitySets\":[\"TestItems\"]}}", Programs.Http(HttpMethod.Get, ServerUrl + "/read/"));
                // The read endpoint rejects writes with 405.
                Assert.StartsWith("405 ", Programs.Http(HttpMethod.Post, ServerUrl + "/read/TestItems", "{}"));
                // Without its test items the run is answered false and not stored.
                Assert.Equal("200 {\"Success\":false}", Programs.Http(HttpMethod.Post, ServerUrl + "/commands/RegisterTestRunResult", "{\"ProjectId\":\"6f1c3a52-8d1e-4c57-9a43-2d4b0c7e9f11\"}"));
                server.Close();
            }

            using (var dbContext = new ReadModelDbContext())
            {
                // Only the valid run produced an event; the rejected one added none.
                Assert.Equal(1, dbContext.Database.SqlQuery<long>("SELECT COUNT(*) FROM Events").Single());
            }
        }

        [Fact]
        public void Start_that_fails_on_the_read_host_frees_the_command_host()
        {
            // A foreign listener holds the read prefix, so the server's start fails there with
            // HttpListenerException.
            var readListener = new HttpListener();
            readListener.Prefixes.Add(ServerUrl + "/read/");
            readListener.Start();
            Assert.ThrowsAny<HttpListenerException>(() => new ServerHost(ServerUrl));
            readListener.Close();

            // Starting again on the same URL succeeds only if the failed start released the
            // command prefix it had already taken.
            using (var server = new ServerHost(ServerUrl))
            {
                server.Close();
            }
        }

        [Fact]
        public void Concurrent_runs_reach_the_read_model_once_each_past_the_buffer()
        {
            using (var server = new ServerHost(ServerUrl, null))
            {
                // Forty parallel posts of the same three-item run.
                Parallel.For(0, 40, run => Programs.Http(HttpMethod.Post, ServerUrl + "/commands/RegisterTestRunResult", Programs.RunJson));
                using (var dbContext = new ReadModelDbContext())
                {
                    // Waits until the 120 expected items show up, or about ten seconds have
                    // passed.
                    for (var wait = 0; wait < 100 && dbContext.TestItems.Count() < 120; wait++)
                    {
                        Thread.Sleep(100);
                    }
                    // The extra half second gives any duplicate writes time to appear, so the
                    // count of 120 below can catch them.
                    Thread.Sleep(500);
                    // Every run id must carry exactly 3 items, and 40 runs times 3 gives the 120
                    // checked next.
                    Assert.Equal(40, dbContext.TestItems.GroupBy(i => i.TestRunId).Count(run => run.Count() == 3));
                    Assert.Equal(120, dbContext.TestItems.Count());
                }
                server.Close();
            }
        }

        [Fact]
        public void Registration_answers_false_when_the_event_store_fails()
        {
            using (var dbContext = new ReadModelDbContext())
            {
                // Without the Events table every write to the event store fails.
                dbContext.Database.ExecuteSqlCommand("DROP TABLE Events");
            }
            var trace = new StringWriter();

            using (var server = new ServerHost(ServerUrl, trace))
            {
                Assert.Equal("200 {\"Success\":false}", Programs.Http(HttpMethod.Post, ServerUrl + "/commands/RegisterTestRunResult", Programs.RunJson));
                server.Close();
            }

            // The failure is answered with Success false and traced with the exception text.
            Assert.Contains("RegisterTestRunResult error: MySql.Data.MySqlClient.MySqlException (0x80004005): Table 'specrun_test.Events' doesn't exist", trace.ToString());
        }
    }
}

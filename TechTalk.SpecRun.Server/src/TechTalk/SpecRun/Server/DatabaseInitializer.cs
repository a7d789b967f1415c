/*
 * Rebuilds the read-model database, then runs the embedded create_event_store_tables.sql script
 * against the same database, one batch at a time.
 */
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using TechTalk.SpecRun.Server.Model.ReadModel;

namespace TechTalk.SpecRun.Server
{
    public static class DatabaseInitializer
    {
        public static void InitDatabase()
        {
            var dbContext = new ReadModelDbContext();
            dbContext.RecreateDatabase();
            // The resource is looked up under Program's namespace; if it is missing, the stream is
            // null and the StreamReader constructor throws.
            using (var reader = new StreamReader(typeof(Program).Assembly.GetManifestResourceStream(typeof(Program), "create_event_store_tables.sql")))
            {
                var script = reader.ReadToEnd();
                // GO is a batch separator for SQL Server tools, not a statement, so the script is
                // split on it; blank pieces are skipped and each batch is trimmed before it runs.
                var commands = script.Split(new string[] { "GO" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var command in commands)
                {
                    if (!String.IsNullOrWhiteSpace(command))
                    {
                        dbContext.Database.ExecuteSqlCommand(command.Trim());
                    }
                }
            }
        }
    }
}

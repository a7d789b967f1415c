using System;
using System.Data.Entity;
using MySql.Data.Entity;
using TechTalk.SpecRun.Server.Commands;

namespace TechTalk.SpecRun.Server.Model.ReadModel
{
    [DbConfigurationType(typeof(MySqlEFConfiguration))]
    public class ReadModelDbContext : DbContext
    {
        // The database is made by InitDatabase only; the check of the default initializer reads
        // utf8mb3 columns, which MySql.Data cannot read from MariaDB.
        static ReadModelDbContext()
        {
            Database.SetInitializer<ReadModelDbContext>(null);
        }

        public ReadModelDbContext() : base("name=Database")
        {
        }

        public DbSet<TestItem> TestItems { get; set; }

        public void RecreateDatabase()
        {
            Database.Delete();
            Database.Create();
        }
    }

    public class TestItem
    {
        public int Id { get; set; }

        public Guid TestRunId { get; set; }

        public Guid ProjectId { get; set; }

        public string Name { get; set; }

        public TestItemResultType Result { get; set; }
    }
}

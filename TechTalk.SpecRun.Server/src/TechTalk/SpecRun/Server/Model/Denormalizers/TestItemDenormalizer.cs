/*
 * Writes one read-model row for each test item of every registered run, keyed by the run's event
 * source id and project, and saves them all with one SaveChanges call.
 */
using System.Linq;
using Ncqrs.Eventing.ServiceModel.Bus;
using TechTalk.SpecRun.Server.Model.ReadModel;

namespace TechTalk.SpecRun.Server.Model.Denormalizers
{
    /// <summary>
    /// Writes the test items of each registered run into the read model.
    /// </summary>
    public class TestItemDenormalizer : IEventHandler<TestRunResultRegistered>
    {
        public void Handle(TestRunResultRegistered evnt)
        {
            using (var dbContext = new ReadModelDbContext())
            {
                // A run with no items saves nothing; a null TestItems makes Select throw before
                // anything is added.
                dbContext.TestItems.AddRange(evnt.TestItems.Select(item => new TestItem
                    {
                        TestRunId = evnt.EventSourceId,
                        ProjectId = evnt.ProjectId,
                        Name = item.Name,
                        Result = item.Result
                    }));
                dbContext.SaveChanges();
            }
        }
    }
}

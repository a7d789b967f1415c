/*
 * Declares the WCF contract for the command endpoint: a single POST operation,
 * RegisterTestRunResult, which takes and returns its command objects as JSON.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using TechTalk.SpecRun.Server.Commands;

namespace TechTalk.SpecRun.Server.CommandServiceHosting
{
	[ServiceContract]
	public interface ICommandService
	{
		[WebInvoke(Method = "POST", UriTemplate = "RegisterTestRunResult", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		[OperationContract]
		RegisterTestRunResultCommandResult RegisterTestRunResult(RegisterTestRunResultCommand command);
	}
}

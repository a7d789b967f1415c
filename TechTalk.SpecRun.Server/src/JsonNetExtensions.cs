/*
 * Puts a Json.NET formatter first in the host's formatter list and returns the builder for
 * chaining.
 */
using Microsoft.ApplicationServer.Http.Description;

static class JsonNetExtensions
{
    public static IHttpHostConfigurationBuilder UseJsonNet(this IHttpHostConfigurationBuilder config)
    {
        config.Configuration.OperationHandlerFactory.Formatters.Insert(0, new JsonNetMediaTypeFormatter());
        return config;
    }
}

/*
 * Reads and writes JSON bodies for any type through one shared Json.NET serializer with default
 * settings; both directions run synchronously and return already finished tasks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

/// <summary>
/// Reads and writes application/json with Json.NET.
/// </summary>
class JsonNetMediaTypeFormatter : MediaTypeFormatter
{
    private readonly JsonSerializer serializer = new JsonSerializer();

    public JsonNetMediaTypeFormatter()
    {
        SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/json"));
    }

    public override bool CanReadType(Type type)
    {
        return true;
    }

    public override bool CanWriteType(Type type)
    {
        return true;
    }

    public override Task<object> ReadFromStreamAsync(Type type, Stream readStream, HttpContent content, IFormatterLogger formatterLogger)
    {
        // Disposing the reader also closes readStream, since Json.NET closes its input by default.
        using (var reader = new JsonTextReader(new StreamReader(readStream)))
        {
            return Task.FromResult(serializer.Deserialize(reader, type));
        }
    }

    public override Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
    {
        // The writer is not disposed, because that would close writeStream, which the caller may
        // still use; Flush alone pushes the buffered text out.
        var writer = new StreamWriter(writeStream);
        serializer.Serialize(writer, value);
        writer.Flush();
        return Task.CompletedTask;
    }
}

// Part of the stand-ins for the HTTP hosting library and the WCF Data Services server: serves the
// requests under a URI on HttpListener.
using System;
using System.Net;
using System.Threading;

sealed class Listener
{
    private readonly HttpListener listener = new HttpListener();

    /// <summary>
    /// serve gets each request with its path below uri; an exception answers 500.
    /// </summary>
    public Listener(Uri uri, Action<HttpListenerContext, string> serve)
    {
        listener.Prefixes.Add(uri.AbsoluteUri.TrimEnd('/') + "/");
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        try
                        {
                            serve(context, context.Request.Url.AbsolutePath.Substring(uri.AbsolutePath.Length).Trim('/'));
                        }
                        catch (Exception)
                        {
                            context.Response.StatusCode = 500;
                        }
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        context.Response.Abort();
                    }
                });
            }
        }) { IsBackground = true }.Start();
    }

    public void Close()
    {
        listener.Close();
    }
}

// Stand-in for Nancy.Hosting.Self, which no registry here serves: NancyHost serves the
// bootstrapper's modules on a URI with System.Net.HttpListener.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Nancy.Hosting.Self
{
    public class NancyHost
    {
        private readonly DefaultNancyBootstrapper bootstrapper;
        private readonly HttpListener listener = new HttpListener();
        private readonly string basePath;

        public NancyHost(DefaultNancyBootstrapper bootstrapper, Uri baseUri)
        {
            this.bootstrapper = bootstrapper;
            basePath = baseUri.AbsolutePath.TrimEnd('/');
            listener.Prefixes.Add(baseUri.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Response response;
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string path = context.Request.Url.AbsolutePath.Substring(basePath.Length).TrimEnd('/');
                Request request = new Request(context.Request.Url.Query, context.Request.ContentType, body);
                response = bootstrapper.Handle(context.Request.HttpMethod, path.Length == 0 ? "/" : path, request);
            }
            catch (Exception ex)
            {
                // Any exception becomes a plain-text 500 carrying the exception message, while
                // Nancy would run its error pipeline and render its own error page.
                response = new Response { StatusCode = 500, ContentType = "text/plain", Contents = ex.Message };
            }
            byte[] contents = Encoding.UTF8.GetBytes(response.Contents ?? "");
            context.Response.StatusCode = response.StatusCode;
            context.Response.ContentType = response.ContentType;
            context.Response.ContentLength64 = contents.Length;
            context.Response.OutputStream.Write(contents, 0, contents.Length);
            context.Response.Close();
        }
    }
}

// Stand-in for Nancy 1.x, which no registry here serves: the module, bootstrapper and
// response members that ZennoLix calls, routing a request by method and path to a fresh module.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using Nancy.Responses;

namespace Nancy
{
    public class NancyModule
    {
        internal readonly Dictionary<string, Func<dynamic, dynamic>> routes = new Dictionary<string, Func<dynamic, dynamic>>();

        public NancyModule()
        {
            Get = new RouteBuilder("GET", this);
            Post = new RouteBuilder("POST", this);
            View = new ViewRenderer();
            Response = new ResponseFormatter();
        }

        public RouteBuilder Get { get; private set; }

        public RouteBuilder Post { get; private set; }

        public ViewRenderer View { get; private set; }

        public ResponseFormatter Response { get; private set; }

        internal Request Request { get; set; }
    }

    public class RouteBuilder
    {
        private readonly string method;
        private readonly NancyModule module;

        public RouteBuilder(string method, NancyModule module)
        {
            this.method = method;
            this.module = module;
        }

        public Func<dynamic, dynamic> this[string path]
        {
            set { module.routes[method + " " + path] = value; }
        }
    }

    public class ViewRenderer
    {
        public Response this[string viewName]
        {
            get
            {
                string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views", viewName + ".html");
                return new Response { ContentType = "text/html", Contents = File.ReadAllText(fileName) };
            }
        }
    }

    public class ResponseFormatter
    {
        public Response AsJson(object model)
        {
            return new JsonResponse(model);
        }
    }

    public class Response
    {
        public Response()
        {
            StatusCode = 200;
        }

        public int StatusCode { get; set; }

        public string ContentType { get; set; }

        public string Contents { get; set; }
    }

    internal class Request
    {
        public Request(string query, string contentType, string body)
        {
            ContentType = contentType ?? "";
            Body = body;
            Query = ParseUrlEncoded(query.TrimStart('?'));
            Form = ContentType.StartsWith("application/x-www-form-urlencoded") ? ParseUrlEncoded(body) : new NameValueCollection();
        }

        public NameValueCollection Query { get; private set; }

        public NameValueCollection Form { get; private set; }

        public string ContentType { get; private set; }

        public string Body { get; private set; }

        private static NameValueCollection ParseUrlEncoded(string text)
        {
            NameValueCollection values = new NameValueCollection();
            foreach (string pair in text.Split('&').Where(p => p.Length > 0))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                values.Add(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')));
            }
            return values;
        }
    }

    public class DefaultNancyBootstrapper
    {
        private List<Type> moduleTypes;

        internal Response Handle(string method, string path, Request request)
        {
            if (moduleTypes == null)
            {
                moduleTypes = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                    .Where(t => typeof(NancyModule).IsAssignableFrom(t) && t != typeof(NancyModule) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                    .ToList();
            }
            foreach (Type moduleType in moduleTypes)
            {
                NancyModule module = (NancyModule)Activator.CreateInstance(moduleType);
                Func<dynamic, dynamic> route;
                if (module.routes.TryGetValue(method + " " + path, out route))
                {
                    module.Request = request;
                    return route(new ExpandoObject());
                }
            }
            return new Response { StatusCode = 404, ContentType = "text/plain", Contents = "Not found: " + method + " " + path };
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}

namespace Nancy.Responses
{
    public class JsonResponse : Response
    {
        public JsonResponse(object model)
        {
            ContentType = "application/json";
            Contents = Newtonsoft.Json.JsonConvert.SerializeObject(model);
        }
    }
}

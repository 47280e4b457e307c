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
using Newtonsoft.Json.Linq;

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
                // Sends the HTML file as written, with no view engine and no other extensions
                // tried; Nancy would locate the view through its view engines and render it.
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
        private readonly string query;
        private readonly string contentType;
        private readonly string body;
        private Dictionary<string, JToken> values;

        public Request(string query, string contentType, string body)
        {
            this.query = query;
            this.contentType = contentType ?? "";
            this.body = body;
        }

        /// <summary>
        /// The query string's values, overridden by the form's or the JSON body's, by case-insensitive name;
        /// collected on first use, once for all the Bind() calls of the request.
        /// </summary>
        public Dictionary<string, JToken> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
                    AddUrlEncoded(query.TrimStart('?'));
                    if (contentType.StartsWith("application/x-www-form-urlencoded"))
                    {
                        AddUrlEncoded(body);
                    }
                    else if (contentType.StartsWith("application/json") && body.Trim().StartsWith("{"))
                    {
                        foreach (JProperty property in JObject.Parse(body).Properties())
                        {
                            values[property.Name] = property.Value;
                        }
                    }
                }
                return values;
            }
        }

        private void AddUrlEncoded(string text)
        {
            NameValueCollection pairs = new NameValueCollection();
            foreach (string pair in text.Split('&').Where(p => p.Length > 0))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                pairs.Add(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')));
            }
            foreach (string name in pairs.AllKeys)
            {
                values[name] = pairs[name];
            }
        }
    }

    public class DefaultNancyBootstrapper
    {
        private readonly List<Type> moduleTypes;

        public DefaultNancyBootstrapper()
        {
            // Only modules with a public parameterless constructor are kept, while Nancy's
            // container can build modules whose constructors take dependencies.
            moduleTypes = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                .Where(t => typeof(NancyModule).IsAssignableFrom(t) && t != typeof(NancyModule) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .ToList();
        }

        /// <summary>
        /// Matches only the exact key of method plus path, case included, and passes an empty
        /// parameters object. Nancy matches patterns case-insensitively, fills captured parameters,
        /// answers HEAD through GET routes and turns a returned string or status code into a
        /// response; this stub does none of these.
        /// </summary>
        internal Response Handle(string method, string path, Request request)
        {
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

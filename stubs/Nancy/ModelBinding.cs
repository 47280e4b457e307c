// Stand-in for Nancy 1.x model binding (Nancy.ModelBinding): Bind() fills the class it is
// assigned to from the query string, a form-urlencoded body or a JSON body.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Nancy.ModelBinding
{
    public static class ModuleExtensions
    {
        public static dynamic Bind(this NancyModule module)
        {
            return new DynamicModelBinderAdapter(module.Request);
        }
    }

    internal class DynamicModelBinderAdapter : DynamicObject
    {
        private readonly Request request;

        public DynamicModelBinderAdapter(Request request)
        {
            this.request = request;
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            Dictionary<string, JToken> values = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in request.Query.AllKeys)
            {
                values[name] = request.Query[name];
            }
            foreach (string name in request.Form.AllKeys)
            {
                values[name] = request.Form[name];
            }
            if (request.ContentType.StartsWith("application/json") && request.Body.Trim().StartsWith("{"))
            {
                foreach (JProperty property in JObject.Parse(request.Body).Properties())
                {
                    values[property.Name] = property.Value;
                }
            }

            result = Activator.CreateInstance(binder.Type);
            foreach (MemberInfo member in binder.Type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                PropertyInfo property = member as PropertyInfo;
                FieldInfo field = member as FieldInfo;
                JToken value;
                if ((property == null || !property.CanWrite) && field == null || !values.TryGetValue(member.Name, out value))
                {
                    continue;
                }
                Type memberType = property != null ? property.PropertyType : field.FieldType;
                if (memberType != typeof(string) && value.Type == JTokenType.String && String.IsNullOrEmpty((string)value))
                {
                    continue;
                }
                if (property != null)
                {
                    property.SetValue(result, value.ToObject(memberType), null);
                }
                else
                {
                    field.SetValue(result, value.ToObject(memberType));
                }
            }
            return true;
        }
    }
}

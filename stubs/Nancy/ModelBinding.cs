// Stand-in for Nancy 1.x model binding (Nancy.ModelBinding): Bind() fills the class it is
// assigned to from the query string, a form-urlencoded body or a JSON body.
using System;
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
            result = Activator.CreateInstance(binder.Type);
            foreach (MemberInfo member in binder.Type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                PropertyInfo property = member as PropertyInfo;
                FieldInfo field = member as FieldInfo;
                JToken value;
                // Values come only from the query string and body; route captures, which Nancy's
                // binder also reads, are not consulted in this stub.
                if ((property == null || !property.CanWrite) && field == null || !request.Values.TryGetValue(member.Name, out value))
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

// Stand-in for ServiceStack's RouteAttribute and IReturn<T> (ServiceStack.Interfaces), which no
// registry here serves: they only mark the cloud service's request types.
using System;

namespace ServiceStack
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }

        public string Path { get; }
        public string Verbs { get; }
    }

    public interface IReturn<T>
    {
    }
}

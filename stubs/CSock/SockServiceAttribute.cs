// Stand-in for CSock.Dependency.SockServiceAttribute (outside socket client library): marks a class
// whose public methods the server may invoke as "Name:Method".
using System;

namespace CSock.Dependency
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SockServiceAttribute : Attribute
    {
        public SockServiceAttribute() { }

        public SockServiceAttribute(string name)
        {
            Name = name;
        }

        /// <summary>The name the server invokes it by; the class name when empty.</summary>
        public string Name { get; set; }
    }
}

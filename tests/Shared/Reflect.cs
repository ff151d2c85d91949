// Test helper: reads an object's own non-public field, e.g. a control of a form the test drives.
using System.Reflection;

namespace Shared
{
    public static class Reflect
    {
        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }
}

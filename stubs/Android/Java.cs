// Stands in for the phone's Java runtime as Mono.Android binds it (Java.Lang, Java.Interop, Android.Runtime).
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        object boxed;

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(int value) => new Object { boxed = value };
        public static explicit operator int(Object value) => (int)value.boxed;
        public static implicit operator Object(string value) => new Object { boxed = value };
        public override string ToString() => boxed?.ToString() ?? base.ToString();
    }

    public static class JavaSystem
    {
        // The phone's native libraries are managed stand-ins here, already loaded with the app.
        public static void LoadLibrary(string libname) { }
    }

    public sealed class Class : Object
    {
        internal Type Type;
        public static Class FromType(Type type) => new Class { Type = type };
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Android.Runtime
{
    public static class Extensions
    {
        /// <summary>
        /// An instance of the wrong type gives null here, while Mono.Android's JavaCast throws
        /// InvalidCastException.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => instance as T;
    }

    public static class ResourceIdManager
    {
        // Ids are compile-time constants of the app's Resource class here; nothing to patch.
        public static void UpdateIdValues() { }

        // The app's generated Resource class (aapt's R), found among the loaded assemblies.
        static Type[] resourceClasses;
        static Type[] Classes
        {
            get
            {
                if (resourceClasses?.Length > 0) return resourceClasses;
                return resourceClasses = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .Where(t => t.Name == "Resource" && t.Namespace != "Android" && t.GetNestedType("Id") != null).ToArray();
            }
        }

        internal static int Lookup(string type, string name)
        {
            var kind = char.ToUpperInvariant(type[0]) + type.Substring(1);
            foreach (var c in Classes)
                if (c.GetNestedType(kind)?.GetField(name) is FieldInfo f) return (int)f.GetValue(null);
            return 0;
        }

        internal static string NameOf(string type, int id)
        {
            var kind = char.ToUpperInvariant(type[0]) + type.Substring(1);
            foreach (var c in Classes)
                foreach (var f in c.GetNestedType(kind)?.GetFields() ?? new FieldInfo[0])
                    if (f.FieldType == typeof(int) && (int)f.GetValue(null) == id) return f.Name;
            return null;
        }
    }
}

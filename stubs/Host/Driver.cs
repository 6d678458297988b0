// Stand-in for the directory host program: the host is not part of this product. It drives a
// plug-in late-bound, as a COM automation client does: out arguments come back in the argument
// array, and the interfaces the host hands in (callbacks) are implemented here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Host
{
    public static class Driver
    {
        /// <summary>Creates the class whose [ProgId] (or, lacking one, full name) is name.</summary>
        public static object Create(string name)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string dll in Directory.GetFiles(dir, "*.dll").Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => a.Location)).Distinct())
            {
                Type[] types;
                try { types = Assembly.LoadFrom(dll).GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                catch (Exception) { continue; }
                foreach (Type t in types.Where(t => t.IsClass && !t.IsAbstract))
                {
                    var progId = t.GetCustomAttribute<ProgIdAttribute>();
                    if ((progId != null && progId.Value == name) || t.FullName == name)
                        return Activator.CreateInstance(t);
                }
            }
            throw new ArgumentException("no class with ProgId or name " + name);
        }

        static IEnumerable<Type> Surface(Type t) => new[] { t }.Concat(t.GetInterfaces());

        /// <summary>
        /// Calls method name on target. args holds the in arguments; "out" may stand for an out
        /// argument. The array returned holds every argument, out values filled in.
        /// </summary>
        public static object Call(object target, string name, object[] args, out object[] all) => Call(target, name, args, out all, out _);

        public static object Call(object target, string name, object[] args, out object[] all, out ParameterInfo[] ps)
        {
            var methods = Surface(target.GetType()).SelectMany(t => t.GetMethods()).Where(m => m.Name == name).ToList();
            var withOut = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length);
            var inOnly = methods.FirstOrDefault(m => m.GetParameters().Count(p => !p.IsOut) == args.Length);
            MethodInfo method = (args.Any(a => "out".Equals(a)) ? withOut ?? inOnly : inOnly ?? withOut)
                ?? throw new MissingMethodException(target.GetType().Name, name);
            ps = method.GetParameters();
            all = new object[ps.Length];
            var given = new Queue<object>(args);
            for (int i = 0; i < ps.Length; i++)
            {
                if (ps[i].IsOut)
                {
                    if (given.Count > 0 && "out".Equals(given.Peek()) && ps.Length == args.Length) given.Dequeue();
                    continue;
                }
                all[i] = Convert(given.Dequeue(), ps[i].ParameterType);
            }
            try { return method.Invoke(target, all); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        public static object Call(object target, string name, params object[] args) => Call(target, name, args, out _);

        public static void Set(object target, string name, string value)
        {
            var prop = Surface(target.GetType()).Select(t => t.GetProperty(name)).First(p => p != null);
            try { prop.SetValue(target, Convert(value, prop.PropertyType)); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        public static bool HasProperty(object target, string name) => Surface(target.GetType()).Any(t => t.GetProperty(name) != null);

        public static object Get(object target, string name)
        {
            var prop = Surface(target.GetType()).Select(t => t.GetProperty(name)).FirstOrDefault(p => p != null);
            if (prop == null) return null;
            try { return prop.GetValue(target); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        static object Convert(object value, Type type)
        {
            if (!(value is string s) || type == typeof(string) || type == typeof(object)) return value;
            if (type == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (type.IsEnum) return Enum.Parse(type, s);
            return System.Convert.ChangeType(s, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The plug-in's last error, where it has GetLastError.</summary>
        public static string LastError(object target)
        {
            try { return Surface(target.GetType()).Any(t => t.GetMethod("GetLastError") != null) ? Call(target, "GetLastError", new object[0], out var all) as string ?? all[0] as string : null; }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// A result code's name: the first declared of the names that share its value.
        /// </summary>
        public static string Name(object code) =>
            code.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).First(f => f.GetValue(null).Equals(code)).Name;

        /// <summary>
        /// Walks GetContactFirst/GetContactNext; each contact goes to visit. Returns the code that
        /// ended the walk.
        /// </summary>
        public static object Contacts(object server, Action<object> visit)
        {
            object code = Call(server, "GetContactFirst", new object[0], out var all);
            while (System.Convert.ToInt32(code) == 0)
            {
                visit(all[0]);
                code = Call(server, "GetContactNext", new object[0], out all);
            }
            return code;
        }

        /// <summary>A named property of a contact where it answers, else GetFieldValue(name).</summary>
        public static string Field(object contact, string name)
        {
            var iface = contact.GetType().GetInterfaces().First(i => i.Name == "IECOMContact");
            string value = null;
            try { value = (string)iface.GetProperty(name)?.GetValue(contact); }
            catch (TargetInvocationException) { }
            try { return value ?? (string)iface.GetMethod("GetFieldValue").Invoke(contact, new object[] { name }); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        public static byte[] Binary(object contact, string name)
        {
            var iface = contact.GetType().GetInterfaces().First(i => i.Name == "IECOMContact");
            return iface.GetMethod("GetBinaryFieldValue").Invoke(contact, new object[] { name }) as byte[];
        }
    }
}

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
        /// <summary>Every class beside the host, by [ProgId] and by full name; read once.</summary>
        static readonly Lazy<Dictionary<string, Type>> Classes = new Lazy<Dictionary<string, Type>>(() =>
        {
            var classes = new Dictionary<string, Type>();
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
                    if (progId != null && !classes.ContainsKey(progId.Value)) classes[progId.Value] = t;
                    if (t.FullName != null && !classes.ContainsKey(t.FullName)) classes[t.FullName] = t;
                }
            }
            return classes;
        });

        /// <summary>Creates the class whose [ProgId] (or, lacking one, full name) is name.</summary>
        public static object Create(string name)
        {
            if (!Classes.Value.TryGetValue(name, out Type type))
                throw new ArgumentException("no class with ProgId or name " + name);
            return Activator.CreateInstance(type);
        }

        static IEnumerable<Type> Surface(Type t) => new[] { t }.Concat(t.GetInterfaces());

        /// <summary>
        /// Calls method name on target. args holds the in arguments; "out" may stand for an out
        /// argument. The array returned holds every argument, out values filled in.
        /// </summary>
        public static object Call(object target, string name, object[] args, out object[] all) => Call(target, name, args, out all, out _);

        public static object Call(object target, string name, object[] args, out object[] all, out MethodInfo method)
        {
            var methods = Surface(target.GetType()).SelectMany(t => t.GetMethods()).Where(m => m.Name == name).ToList();
            var withOut = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length);
            var inOnly = methods.FirstOrDefault(m => m.GetParameters().Count(p => !p.IsOut) == args.Length);
            method = (args.Any(a => "out".Equals(a)) ? withOut ?? inOnly : inOnly ?? withOut)
                ?? throw new MissingMethodException(target.GetType().Name, name);
            var ps = method.GetParameters();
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

        static PropertyInfo Property(object target, string name) =>
            Surface(target.GetType()).Select(t => t.GetProperty(name)).FirstOrDefault(p => p != null);

        public static void Set(object target, string name, string value)
        {
            var prop = Property(target, name);
            try { prop.SetValue(target, Convert(value, prop.PropertyType)); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        public static bool HasProperty(object target, string name) => Property(target, name) != null;

        public static object Get(object target, string name)
        {
            var prop = Property(target, name);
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

        static Type ContactInterface(object contact) => contact.GetType().GetInterfaces().First(i => i.Name == "IECOMContact");

        /// <summary>A named property of a contact where it answers, else GetFieldValue(name).</summary>
        public static string Field(object contact, string name)
        {
            var iface = ContactInterface(contact);
            string value = null;
            try { value = (string)iface.GetProperty(name)?.GetValue(contact); }
            catch (TargetInvocationException) { }
            try { return value ?? (string)iface.GetMethod("GetFieldValue").Invoke(contact, new object[] { name }); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        public static byte[] Binary(object contact, string name) =>
            ContactInterface(contact).GetMethod("GetBinaryFieldValue").Invoke(contact, new object[] { name }) as byte[];
    }
}

// Stand-in for the directory host program (see Driver.cs). Usage:
//   Host.exe <ProgId or class name> step [-- step ...]
// A step is one of:
//   Name=value                 set a property (value: text or @file)
//   Name                       print a property
//   Method arg ...             call a method; an arg is text, @file (the file's text), "out" for
//                              an out argument (picks the overload), or "callback" (the host's sink)
//   contacts name ...          walk the contacts and print, for each, the named properties or
//                              fields; bin:name prints the size of a binary field
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Host
{
    public class Callback : Jallavik.Directory.Domino.IDominoValueCallback, EGooglePeopleReplicator.IProgressCallback
    {
        public void OnValueFound(string key, string value, string optional) =>
            Console.WriteLine($"  callback: {key} = {value}" + (optional != null ? $" ({optional})" : ""));

        public void ProgressInfo(int step, int max, string text) => Console.WriteLine($"  progress: {step}/{max} {text}");
    }

    public static class Program
    {
        public static int Main(string[] argv)
        {
            if (argv.Length < 2)
            {
                Console.Error.WriteLine("usage: Host.exe <ProgId> step [-- step ...]");
                return 2;
            }
            object target = Driver.Create(argv[0]);
            Console.WriteLine($"created {target.GetType().FullName}");
            var step = new List<string>();
            foreach (string arg in argv.Skip(1).Concat(new[] { "--" }))
            {
                if (arg != "--") { step.Add(arg); continue; }
                if (step.Count > 0) target = Run(target, step);
                step.Clear();
            }
            return 0;
        }

        static object Run(object target, List<string> step)
        {
            string name = step[0];
            try
            {
                if (name.Contains("=") && step.Count == 1)
                {
                    string[] kv = name.Split(new[] { '=' }, 2);
                    Driver.Set(target, kv[0], kv[1].StartsWith("@") ? File.ReadAllText(kv[1].Substring(1)) : kv[1]);
                    Console.WriteLine($"{kv[0]} = {kv[1]}");
                }
                else if (step.Count == 1 && Driver.HasProperty(target, name))
                    Console.WriteLine($"{name}: {Show(Driver.Get(target, name))}");
                else if (name == "contacts")
                {
                    int n = 0;
                    object code = Driver.Contacts(target, c =>
                    {
                        var parts = step.Skip(1).Select(f => f.StartsWith("bin:")
                            ? $"{f.Substring(4)}: " + (Driver.Binary(c, f.Substring(4)) is byte[] b ? $"{b.Length} bytes" : "none")
                            : $"{f}={Show(Driver.Field(c, f))}");
                        Console.WriteLine($"contact {n++}: " + string.Join(" | ", parts));
                    });
                    Console.WriteLine($"contacts: {n}, ended with {Driver.Name(code)}");
                    Failed(target, code);
                }
                else
                {
                    object[] args = step.Skip(1).Select(a => a == "callback" ? new Callback()
                        : a.StartsWith("@") ? (object)File.ReadAllText(a.Substring(1)) : a).ToArray();
                    object result = Driver.Call(target, name, args, out object[] all, out var method);
                    Console.WriteLine(method.ReturnType == typeof(void) ? $"{name} done" : $"{name} -> {Show(result)}");
                    var ps = method.GetParameters();
                    for (int i = 0; i < all.Length; i++)
                        if (ps[i].IsOut)
                            Console.WriteLine($"  {ps[i].Name}: {Show(all[i])}");
                    if (result != null && !(result is string) && !result.GetType().IsPrimitive && !result.GetType().IsEnum && !result.GetType().IsArray)
                    {
                        Console.WriteLine($"  now driving {result.GetType().FullName}");
                        return result;
                    }
                    Failed(target, result);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{name} threw {ex.GetType().Name}: {ex.Message}");
                Console.WriteLine($"  last error: {Driver.LastError(target)}");
            }
            return target;
        }

        static void Failed(object target, object result)
        {
            if (!false.Equals(result) && !(result != null && result.GetType().IsEnum && System.Convert.ToInt32(result) != 0))
                return;
            string error = Driver.LastError(target);
            if (!string.IsNullOrEmpty(error))
                Console.WriteLine($"  last error: {error}");
        }

        static string Show(object value)
        {
            if (value is string[] a) return "[" + string.Join(", ", a) + "]";
            if (value is byte[] b) return $"{b.Length} bytes";
            if (value is Enum) return Driver.Name(value);
            return value?.ToString() ?? "(null)";
        }
    }
}

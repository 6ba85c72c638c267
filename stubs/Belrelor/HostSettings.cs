/*
 * Stand-in for the host ERP's preferences and user list, read from one plain settings file
 * (stubs/Host/host.settings). Each line is NAME=VALUE; a line starting with # is a comment. A line
 * "USER name=password;apl;main modules;secondary modules;privileges" lists a user that GetPriv
 * accepts; the modules are bit sets and the privileges a comma-separated list of the 32 slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Belrelor
{
    public class HostUser
    {
        public string Password { get; set; }
        public string Apl { get; set; }
        public uint MainModules { get; set; }
        public uint SecondaryModules { get; set; }
        public ushort[] Privileges { get; set; }
    }

    public static class HostSettings
    {
        static readonly Dictionary<string, string> prefs = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        static readonly Dictionary<string, HostUser> users = new Dictionary<string, HostUser>(StringComparer.InvariantCultureIgnoreCase);

        public static void Load(string path)
        {
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                var eq = line.IndexOf('=');
                if (line.Length == 0 || line.StartsWith("#") || eq < 0) continue;
                var name = line.Substring(0, eq).Trim();
                var value = line.Substring(eq + 1).Trim();
                if (name.StartsWith("USER ", StringComparison.InvariantCultureIgnoreCase))
                {
                    var parts = value.Split(';');
                    users[name.Substring(5).Trim()] = new HostUser
                    {
                        Password = parts[0],
                        Apl = parts.ElementAtOrDefault(1) ?? "",
                        MainModules = uint.Parse(parts.ElementAtOrDefault(2) ?? "0"),
                        SecondaryModules = uint.Parse(parts.ElementAtOrDefault(3) ?? "0"),
                        Privileges = (parts.ElementAtOrDefault(4) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(ushort.Parse).ToArray()
                    };
                }
                else
                {
                    prefs[name] = value;
                }
            }
        }

        /// <summary>The preference's value, or an empty string when it is not set.</summary>
        public static string Get(string name)
        {
            return prefs.TryGetValue(name, out var value) ? value : "";
        }

        /// <summary>The preferences whose names start with prefix, as (rest of the name, value), in name order.</summary>
        public static IEnumerable<(string Name, string Value)> Named(string prefix)
        {
            return prefs.Where(p => p.Key.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => (p.Key.Substring(prefix.Length), p.Value));
        }

        /// <summary>The user with this name and password, or null.</summary>
        public static HostUser FindUser(string name, string password)
        {
            return name != null && users.TryGetValue(name, out var user) && user.Password == password ? user : null;
        }
    }
}

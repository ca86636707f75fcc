/*
 * Reads the version once, when Display is initialised, preferring the informational version, then
 * the assembly version, then "unknown".
 */
using System.Reflection;

namespace MpcHcVideoEditor.Helpers
{
    /// <summary>The running build's version, with any "+commit" suffix trimmed off.</summary>
    public static class AppVersion
    {
        private static string Read()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                                   ?? assembly.GetName().Version?.ToString() ?? "unknown";
            // "1.4.2+9f3c1e" becomes "1.4.2", while a plus at index 0 keeps the whole string so
            // the result never becomes empty.
            int plus = informational.IndexOf('+');
            return plus > 0 ? informational[..plus] : informational;
        }
        public static string Display { get; } = Read();
    }
}

using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Shared.Resources
{
    /// <summary>
    /// Turns "{Key}" texts (grid headers, captions) into strings of the program's resources.
    /// </summary>
    public static class Properties
    {
        private static ResourceManager resourceManager;

        /// <summary>
        /// Uses the resource baseName of the assembly that calls this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetResource(string baseName)
        {
            resourceManager = new ResourceManager(baseName, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// "{Key}" gives the resource text of Key, or Key when there is none; other text is
        /// returned as it is.
        /// </summary>
        public static string GetString(string text)
        {
            if (text == null || text.Length < 2 || !text.StartsWith("{") || !text.EndsWith("}"))
            {
                return text;
            }
            string key = text.Substring(1, text.Length - 2);
            string value = null;
            try
            {
                value = resourceManager?.GetString(key);
            }
            catch (MissingManifestResourceException)
            {
            }
            return value ?? key;
        }
    }
}

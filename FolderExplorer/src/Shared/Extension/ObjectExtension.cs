using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace System.Extension
{
    public static class ObjectExtension
    {
        /// <summary>
        /// Writes a [Serializable] object to file; the file keeps its type for Load.
        /// </summary>
        public static void SaveEx(this object obj, string file)
        {
            using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Reads back an object written by SaveEx.
        /// </summary>
        public static object Load(this string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// Copies each public readable property of source to the public writable property of
        /// target with the same name when its type accepts the value. Indexers are skipped, and so
        /// are properties whose type cannot be loaded (WPF types under Mono) or whose getter throws.
        /// </summary>
        public static void CopyTo(this object source, object target)
        {
            var targetProperties = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var sourceProperty in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                try
                {
                    if (sourceProperty.GetGetMethod() == null || sourceProperty.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    foreach (var targetProperty in targetProperties)
                    {
                        if (targetProperty.Name == sourceProperty.Name
                            && targetProperty.GetSetMethod() != null
                            && targetProperty.GetIndexParameters().Length == 0
                            && targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                        {
                            targetProperty.SetValue(target, sourceProperty.GetValue(source));
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // Skipped: see the summary.
                }
            }
        }
    }
}

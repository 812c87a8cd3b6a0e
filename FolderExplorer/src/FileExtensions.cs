/*
 * Turns a file extension into a readable file-type description. Descriptions come first from a CSV
 * list embedded in the assembly and then from the Windows registry under HKEY_CLASSES_ROOT.
 * GetApplicationName loads the embedded list once under a lock and answers from it. On a miss it
 * calls GetDescription, which tries several registry keys and then falls back to a made-up name,
 * and the result is cached in the same list.
 */
using Microsoft.Win32;
using Shared.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Policy;
using FolderExplorer.Model;
using Shared;

namespace FolderExplorer
{
    public static class FileExtensions
    {
        /// <summary>
        /// Keys are extensions with their leading dot, such as ".txt", and values are descriptions.
        /// The list holds both the embedded entries and cached registry results, and it is only
        /// used inside the lock.
        /// </summary>
        static SortedList<string, string> AppNameList = new SortedList<string, string>();
        private static object lockObject = new object();

        private static void LoadList()
        {
            // An empty list means the resources have not been loaded yet. This check depends on
            // the caller already holding lockObject.
            if (AppNameList.Count == 0)
            {
                System.Reflection.Assembly myAssembly;
                System.IO.Stream myStream;

                myAssembly = System.Reflection.Assembly.GetExecutingAssembly();

                System.Globalization.CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                string defaultResourceName = "FolderExplorer.Resources.ExtensionList.csv";
                // The culture-specific resource wins when it exists. For example, culture ja-JP
                // looks for "ExtensionList-ja-jp.csv", and the default file is used when that
                // resource is missing.
                string cultureResourceName = $"FolderExplorer.Resources.ExtensionList-{currentCulture.ToString().ToLower()}.csv";

                myStream = myAssembly.GetManifestResourceStream(cultureResourceName);
                if (myStream == null)
                {
                    myStream = myAssembly.GetManifestResourceStream(defaultResourceName);
                }
                using (StreamReader sr = new StreamReader(myStream))
                {
                    // Splitting on both CR and LF leaves an empty string between each CRLF pair;
                    // the whitespace check below skips these.
                    var lines = sr.ReadToEnd().Split('\r', '\n');
                    char[] kugiri = { ',' };
                    foreach (string line in lines)
                    {
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            var array = line.Split(kugiri);
                            // Each line is "extension,description" with no leading dot, so
                            // "txt,Text" gives the key ".txt". Only the first two fields are read,
                            // and a line with no comma throws here.
                            string key = "." + array[0];
                            // When an extension appears more than once, its first line wins.
                            if (AppNameList.ContainsKey(key) == false)
                            {
                                AppNameList.Add(key, array[1]);
                            }
                        }
                    }
                    myStream.Dispose();
                }
            }
        }

        /// <summary>
        /// 拡張子から属性（アプリケーション名）を返す
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetApplicationName(string extension)
        {
            // The lower-cased extension is both the lookup key and the cache key, and a null
            // extension throws here.
            string ext = extension.ToLower();

            lock (lockObject)
            {
                LoadList();

                if (AppNameList.ContainsKey(ext))
                {
                    return (AppNameList[ext]);
                }
                else
                {
                    // On a miss, the registry is asked using the caller's own spelling. The answer
                    // is then cached under the lower-cased key, so later calls for that extension
                    // skip the registry.
                    var name = FileExtensions.GetDescription(extension);
                    // An empty extension is never cached, so every call for it reads the registry
                    // again.
                    if (!string.IsNullOrEmpty(extension))
                    {
                        AppNameList.Add(ext, name);
                    }
                    return (name);
                }
            }
        }

        /// <summary>
        /// Returns the unnamed default value of a HKEY_CLASSES_ROOT subkey. It returns null when
        /// the key is missing or its default value is not a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static string ReadDefaultValue(string regKey)
        {
            using (RegistryKey rk = Registry.ClassesRoot.OpenSubKey(regKey, false))
            {
                if (rk != null)
                {
                    var value = rk.GetValue("") as string;
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes an extension with or without its dot and tries, in order: ProgIDs named as subkeys
        /// of the extension's key, its OpenWithProgids values, a "&lt;ext&gt;file" key, and finally
        /// the text "&lt;ext&gt; file".
        /// </summary>
        public static string GetDescription(string ext)
        {
            string s = "";

            // A lone "." is not stripped, so it leads to a lookup of the key "..".
            if (ext.StartsWith(".") && ext.Length > 1)
            {
                ext = ext.Substring(1);
            }

            using (RegistryKey rkExt = Registry.ClassesRoot.OpenSubKey("." + ext, false))
            {
                if (rkExt != null)
                {
                    foreach (string name in rkExt.GetSubKeyNames())
                    {
                        // Only subkey names that contain a dot are tried as ProgIDs, and the first
                        // one with a non-empty description stops the search.
                        if (name.Contains("."))
                        {
                            s = ReadDefaultValue(name);
                            if (!string.IsNullOrEmpty(s))
                            {
                                break;
                            }
                        }
                    }

                    using (RegistryKey rkOpenWith = rkExt.OpenSubKey("OpenWithProgids"))
                    {
                        if (rkOpenWith != null)
                        {
                            // Every value name under OpenWithProgids is treated as a ProgID to
                            // look up.
                            string[] openWithProgIDs = rkOpenWith.GetValueNames();
                            // A description found here replaces any found among the subkeys; a key
                            // with no values leaves it, and the fallbacks below still apply.
                            foreach (var name in openWithProgIDs)
                            {
                                s = ReadDefaultValue(name);
                                if (!string.IsNullOrEmpty(s))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Example: "xyz" with no registry entries tries the key "xyzfile" and then returns
            // "xyz file".
            if (string.IsNullOrEmpty(s))
            {
                s = ReadDefaultValue(ext + "file");
            }
            if (string.IsNullOrEmpty(s))
            {
                s = ext + " file";
            }
            return (s);
        }
    }
}

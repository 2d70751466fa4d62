/*
 * Finds and loads plugin types from assembly files at run time. Every overload reduces a type to
 * its full name before searching. LoadPlugin returns one exactly named type from a given file and
 * reports each failure as InvalidPluginException. ScanFolder collects every type that implements a
 * named interface from the DLLs in a folder and skips files that fail to load.
 * AssemblyResolveEventHandler resolves dependencies from a folder next to the executing assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SolbeZo.Core
{
    internal static class PluginHandler
    {
        public static PluginWrapper LoadPlugin<T>(string filePath)
        {
            return LoadPlugin(filePath, typeof(T).FullName);
        }

        public static PluginWrapper LoadPlugin(string filePath, Type pluginType)
        {
            return LoadPlugin(filePath, pluginType.FullName);
        }

        public static PluginWrapper LoadPlugin(string filePath, string pluginType)
        {
            FileInfo pluginFile = new FileInfo(filePath);
            if (!pluginFile.Exists)
            {
                // A missing file is reported before any load attempt, with its path and the
                // requested type name attached.
                throw new InvalidPluginException(string.Format("The plugin file '{0}' does not exist", filePath))
                {
                    FilePath = filePath,
                    Type = pluginType
                };
            }

            try
            {
                // Any load or type-enumeration error is caught below and rethrown as
                // InvalidPluginException, with the original kept as the inner exception.
                Assembly pluginAssembly = Assembly.LoadFile(filePath);
                if (pluginAssembly != null)
                {
                    Type[] types = pluginAssembly.GetTypes();
                    // The match is on the exact full name, namespace included.
                    Type plugin = types.Where((t) => t.FullName == pluginType).FirstOrDefault();
                    if (plugin != null)
                    {
                        return new PluginWrapper
                        {
                            FilePath = filePath,
                            Type = plugin
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidPluginException(string.Format("Loading plugin '{0}' failed", filePath), ex)
                {
                    Type = pluginType,
                    FilePath = filePath
                };
            }

            // Reached when the assembly loads but has no type with the requested full name.
            throw new InvalidPluginException(string.Format("No plugin found in file '{0}'", filePath))
            {
                Type = pluginType,
                FilePath = filePath
            };
        }

        public static IList<PluginWrapper> ScanFolder<T>(string folder)
        {
            return ScanFolder(folder, typeof(T).FullName);
        }

        public static IList<PluginWrapper> ScanFolder(string folder, Type pluginInterfaceType)
        {
            return ScanFolder(folder, pluginInterfaceType.FullName);
        }

        public static IList<PluginWrapper> ScanFolder(string folder, string pluginInterfaceType)
        {
            List<PluginWrapper> result = new List<PluginWrapper>();
            

            // Only files directly in the folder are scanned, and only those with a ".dll"
            // extension in any letter case.
            foreach (string file in Directory.GetFiles(folder))
            {
                FileInfo fileInfo = new FileInfo(file);
                if(fileInfo.Extension.ToLower() != ".dll")
                {
                    continue;
                }

                try
                {
                    Assembly pluginAssembly = Assembly.LoadFile(file);
                    if (pluginAssembly != null)
                    {
                        Type[] types = pluginAssembly.GetTypes();
                        // GetInterface matches by interface name, so a type qualifies when it
                        // implements an interface with that name.
                        var pluginTypes = types.Where((t) => t.GetInterface(pluginInterfaceType) != null);
                        result.AddRange(
                            pluginTypes.Select((t) => new PluginWrapper() { FilePath = file, Type = t })
                        );
                    }
                }
                catch (Exception)
                {

                }
            }

            return result;
        }
        
        public static Assembly AssemblyResolveEventHandler(string folder, object sender, ResolveEventArgs args)
        {
            // The search folder is relative to the executing assembly's directory, not to the
            // process working directory.
            foreach(string file in Directory.GetFiles(Path.Combine(GetCurrentDirectory(), folder)))
            {
                FileInfo fileInfo = new FileInfo(file);
                if (fileInfo.Extension.ToLower() != ".dll")
                {
                    continue;
                }

                try
                {
                    Assembly assembly = Assembly.LoadFile(file);
                    // Only an exact match on the full assembly name (name, version, culture and
                    // key) is returned.
                    if(assembly.FullName == args.Name)
                    {
                        return assembly;
                    }
                }
                catch(Exception)
                {

                }
            }

            // Returning null tells the runtime that this handler could not resolve the assembly.
            return null;
        }

        public static string GetCurrentDirectory()
        {
            // This is the directory of the assembly containing this code.
            FileInfo fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
            return fileInfo.Directory.FullName;
        }
    }
}

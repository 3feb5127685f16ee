/*
 * Resolves assemblies the runtime cannot find by serving them from resources embedded in the
 * executing assembly. Attach hooks ResolveAssembly to the current AppDomain's AssemblyResolve
 * event once. Each request is answered first by an already loaded assembly with the same name and
 * culture, then by looking the lowercased, culture-prefixed name up in the two resource maps.
 * Entries ending in ".compressed" are inflated into memory, and the bytes are loaded with symbols
 * when a symbol entry exists. Names that yield no embedded assembly go into a lock-guarded cache,
 * so later requests for them return null at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache; the cache is read and written only inside this lock.
        /// </summary>
        private static readonly object nullCacheLock = new object();
        /// <summary>
        /// Keys are full request names from ResolveEventArgs.Name; only key presence is checked,
        /// and the value is always true.
        /// </summary>
        private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Keys are lowercased simple names, prefixed with the culture name and a dot for satellite
        /// assemblies; values are manifest resource names.
        /// </summary>
        private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>()
        {
            { "costura", "costura.costura.dll.compressed" },
            { "system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll.compressed" },
        };
        /// <summary>
        /// Same keys as assemblyNames; a match here makes the loader pass symbol bytes along with
        /// the assembly bytes.
        /// </summary>
        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>()
        {
            { "costura", "costura.costura.pdb.compressed" },
        };

        /// <summary>
        /// 0 until the first Attach call, then 1; it is swapped atomically so the handler is
        /// subscribed only once.
        /// </summary>
        private static int isAttached;

        /// <summary>
        /// A null culture maps to the empty string, so it compares equal to the invariant culture,
        /// whose Name is empty.
        /// </summary>
        private static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Only the simple name and culture are compared, ignoring case, and version is not, so a
        /// request for version 2.0 is satisfied by a loaded 1.0 of the same name.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }
        private static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }
        /// <summary>
        /// Compressed resources are fully inflated into a MemoryStream rewound to 0, giving the
        /// caller a stream with a known Length for ReadStream; the resource and deflate streams are
        /// disposed on return.
        /// </summary>
        private static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullName))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var manifestResourceStream = new MemoryStream();
                    CopyTo(compressStream, manifestResourceStream);
                    manifestResourceStream.Position = 0;

                    return manifestResourceStream;
                }
            }
            return executingAssembly.GetManifestResourceStream(fullName);
        }
        /// <summary>
        /// A name missing from the map returns null, which the caller treats as not embedded.
        /// </summary>
        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }
        /// <summary>
        /// The buffer is sized from stream.Length, so the stream must report its length.
        /// </summary>
        private static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }
        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Example: a request for Foo with culture de-DE becomes the key "de-DE.foo", and with
            // the invariant culture just "foo"; the culture prefix keeps its case.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                // A missing assembly entry ends the lookup with null before any symbols are looked
                // up.
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }
            // Symbols are optional; without a matching entry the assembly loads from its bytes
            // alone.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolsData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolsData);
                }
            }
            return Assembly.Load(assemblyData);
        }
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var name = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(name);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }
                // A retargetable request with no embedded copy goes back to Assembly.Load, which
                // can raise this event again for the same name; the cache entry written just above
                // makes that nested call return null.
                if ((name.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(name);
                }
            }
            return assembly;
        }

        public static void Attach()
        {
            // Exchange returns the previous value, so only the call that turns 0 into 1 subscribes
            // the handler.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly ;
        }
    }
}

/*
 * Tests, through reflection, that the loader's ResolveAssembly handler returns the already loaded
 * Quavirix assembly whatever version is requested, and null for a name it cannot resolve.
 */
using System;
using System.Reflection;
using Xunit;

namespace Quavirix.Tests
{
    public class AssemblyLoaderTests
    {
        // The loader as the built program holds it; WPF types are never touched, so this loads on Linux.
        private static readonly Type Loader = Type.GetType("Costura.AssemblyLoader, Quavirix", true);

        private static Assembly Resolve(string name)
        {
            var method = Loader.GetMethod("ResolveAssembly", BindingFlags.Public | BindingFlags.Static);
            // Invokes the static handler with a null sender and a ResolveEventArgs built from the
            // full name.
            return (Assembly)method.Invoke(null, new object[] { null, new ResolveEventArgs(name) });
        }

        [Fact]
        public void LoadedAssemblyIsReturnedWhateverVersionIsAsked()
        {
            var assembly = Resolve("Quavirix, Version=9.9.9.9, Culture=neutral, PublicKeyToken=null");

            Assert.Same(Loader.Assembly, assembly);
        }

        [Fact]
        public void UnknownNameResolvesToNull()
        {
            Assert.Null(Resolve("Quavirix.Missing, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
        }
    }
}

// Stand-in for the CS-Script library (CSScriptLibrary), which is not served by NuGet here.
// Written from its callers in the game (Player.cs, ExecuteScript): compiles C# text in memory with Roslyn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace CSScriptLibrary
{
    /// <summary>
    /// Compiles C# script text into an in-memory assembly.
    /// </summary>
    public static class CSScript
    {
        /// <summary>
        /// Compiles <paramref name="code"/> as a library against the given assemblies and the runtime's
        /// trusted platform assemblies, loads it into the process and returns it.
        /// Throws when the code does not compile; the message holds the compiler's errors, one per line.
        /// </summary>
        public static Assembly LoadCode(string code, params string[] refAssemblies)
        {
            var paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string path in refAssemblies.Where(File.Exists))
            {
                paths.TryAdd(Path.GetFileName(path), path);
            }
            string tpa = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string ?? string.Empty;
            foreach (string path in tpa.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                paths.TryAdd(Path.GetFileName(path), path);
            }

            CSharpCompilation compilation = CSharpCompilation.Create(
                "Script_" + Guid.NewGuid().ToString("N"),
                new[] { CSharpSyntaxTree.ParseText(code ?? string.Empty) },
                paths.Values.Select(p => MetadataReference.CreateFromFile(p)),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            using (var stream = new MemoryStream())
            {
                var result = compilation.Emit(stream);
                if (!result.Success)
                {
                    var errors = result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.ToString());
                    throw new InvalidOperationException(string.Join(Environment.NewLine, errors));
                }
                return Assembly.Load(stream.ToArray());
            }
        }
    }

    /// <summary>
    /// Creates objects from a script assembly.
    /// </summary>
    public static class CSScriptExtensions
    {
        /// <summary>
        /// Creates an instance with its parameterless constructor of the first public, non-abstract class
        /// of the assembly; the game passes "*" as the type name.
        /// </summary>
        public static object CreateObject(this Assembly assembly, string typeName)
        {
            Type type = assembly.GetExportedTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract);
            if (type == null)
            {
                throw new TypeLoadException("Type '" + typeName + "' was not found in " + assembly.FullName + ".");
            }
            return Activator.CreateInstance(type);
        }
    }
}

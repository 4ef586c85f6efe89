/*
 * Compiles a plug-in source file into an in-memory assembly, choosing the compiler from the
 * lowercased file extension. C# goes through the CodeDom C# provider, and JScript is refused with
 * a compile exception. Everything else is parsed and emitted as Visual Basic with Roslyn, then
 * loaded from the emitted bytes. Both compilers get the same reference list: the paths added
 * through AddReference first, then the files of assemblies already loaded in the current domain.
 * Only the first compile error reaches the caller, as a ScriptEngineCompileException, and warnings
 * are dropped.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;

namespace LANNEVEL.Common.Scripting
{
    /// <summary>
    /// A plug-in in a source file, compiled when first used: C# for ".cs", JScript for ".js",
    /// Visual Basic for anything else.
    /// </summary>
    public class SourceConfiguration : PluginConfiguration
    {
        /// <summary>
        /// Passed as global imports to the Visual Basic compilation only; C# sources get nothing
        /// beyond their own using directives.
        /// </summary>
        private static readonly string[] _aImports = { "Microsoft.VisualBasic", "System", "System.Collections", "System.Collections.Generic", "System.Diagnostics", "System.Text" };

        private ScriptReferences _oReferences = new ScriptReferences();

        public ScriptReferences References
        {
            get { return _oReferences; }
        }

        /// <summary>
        /// Appends without checking for duplicates, and GetReferences lists every added path even
        /// when two share a file name.
        /// </summary>
        public void AddReference( string fileName, string name )
        {
            ScriptReference oReference = new ScriptReference();
            oReference.FileName = fileName;
            oReference.Name = name;
            _oReferences.Add( oReference );
        }

        protected virtual string GetExtension()
        {
            // Lowercasing lets "Plugin.CS" count as C#, while "Plugin.txt" or a name with no
            // extension falls through to ".vb".
            string strExtension = Path.GetExtension( FileName ).ToLowerInvariant();
            return strExtension == ".cs" || strExtension == ".js" ? strExtension : ".vb";
        }

        protected override Assembly Load()
        {
            string strExtension = GetExtension();
            if ( strExtension == ".js" )
            {
                // The error has line and column 0 and an empty error number, because no position
                // in the source applies.
                throw new ScriptEngineCompileException( new CompilerError( FileName, 0, 0, string.Empty, "JScript plug-ins cannot be compiled on this platform" ) );
            }

            // Built anew on each Load, so it reflects whatever assemblies are loaded at that
            // moment.
            List<string> oReferences = GetReferences();
            if ( strExtension == ".cs" )
            {
                CompilerParameters oParameters = new CompilerParameters( oReferences.ToArray() );
                oParameters.GenerateInMemory = true;
                CompilerResults oResults = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromFile( oParameters, FileName );
                // Errors holds warnings too; the first real error aborts the load, and any later
                // ones go unreported.
                foreach ( CompilerError oError in oResults.Errors )
                {
                    if ( !oError.IsWarning )
                    {
                        throw new ScriptEngineCompileException( oError );
                    }
                }
                return oResults.CompiledAssembly;
            }

            // Debian's Mono has no VB compiler, so VB is compiled in process, with the imports
            // that the VB compiler gives every source by default.
            oReferences.Add( typeof( Microsoft.VisualBasic.Constants ).Assembly.Location );
            List<MetadataReference> oMetadata = new List<MetadataReference>();
            foreach ( string strReference in oReferences )
            {
                oMetadata.Add( MetadataReference.CreateFromFile( strReference ) );
            }
            SyntaxTree oTree = VisualBasicSyntaxTree.ParseText( File.ReadAllText( FileName ), null, FileName );
            // A fresh GUID in "N" form gives each compilation its own assembly name, even when the
            // same file is compiled twice.
            VisualBasicCompilation oCompilation = VisualBasicCompilation.Create( "Plugin" + Guid.NewGuid().ToString( "N" ),
                new SyntaxTree[] { oTree }, oMetadata, new VisualBasicCompilationOptions( OutputKind.DynamicallyLinkedLibrary ).WithGlobalImports( GlobalImport.Parse( _aImports ) ) );
            using ( MemoryStream oImage = new MemoryStream() )
            {
                EmitResult oResult = oCompilation.Emit( oImage );
                foreach ( Diagnostic oDiagnostic in oResult.Diagnostics )
                {
                    if ( oDiagnostic.Severity == DiagnosticSeverity.Error )
                    {
                        LinePosition oStart = oDiagnostic.Location.GetLineSpan().StartLinePosition;
                        throw new ScriptEngineCompileException( new CompilerError( FileName, oStart.Line + 1, oStart.Character + 1, oDiagnostic.Id, oDiagnostic.GetMessage() ) );
                    }
                }
                // An assembly loaded from bytes has an empty Location, so GetReferences skips it
                // and later compilations do not receive it as a reference.
                return Assembly.Load( oImage.ToArray() );
            }
        }

        /// <summary>
        /// The referenced files, then every assembly file loaded in this domain under a name not
        /// taken yet, so plug-ins see the types of the program that runs them.
        /// </summary>
        private List<string> GetReferences()
        {
            List<string> oFiles = new List<string>();
            // Names compare case-insensitively, so an added "Foo.dll" blocks a loaded assembly
            // named "foo".
            Dictionary<string, bool> oNames = new Dictionary<string, bool>( StringComparer.OrdinalIgnoreCase );
            foreach ( ScriptReference oReference in _oReferences )
            {
                oFiles.Add( oReference.FileName );
                oNames[Path.GetFileNameWithoutExtension( oReference.FileName )] = true;
            }
            foreach ( Assembly oAssembly in AppDomain.CurrentDomain.GetAssemblies() )
            {
                // Dynamic assemblies and assemblies loaded from bytes have no file to reference.
                // The name check keeps the first file for each simple name, and explicit
                // references win over loaded ones.
                if ( oAssembly.IsDynamic || string.IsNullOrEmpty( oAssembly.Location ) || oNames.ContainsKey( oAssembly.GetName().Name ) )
                {
                    continue;
                }
                oNames[oAssembly.GetName().Name] = true;
                oFiles.Add( oAssembly.Location );
            }
            return oFiles;
        }
    }
}

/*
 * Writes plugin source files to the temp folder, lets the plugin configurations compile them and
 * create the named class, and checks each instance through ITransform. ITransform is declared here
 * so that the plugin and the test share one type. The tests cover a C# plugin created directly and
 * again after Export and Install, compile errors that carry the compiler's file and position, a
 * VBScript class found by the interface it implements, and a JavaScript source rejected with a
 * compile exception.
 */
using System;
using System.IO;
using LANNEVEL.Common.Scripting;
using Xunit;

namespace BrariZo.Tests
{
    /// <summary>
    /// The plugin sources name this interface as BrariZo.Tests.ITransform; the casts in the tests
    /// only succeed if the compiled class implements this very type.
    /// </summary>
    public interface ITransform
    {
        string Apply(string text);
    }

    public class ScriptingTests
    {
        private static string WriteSource(string extension, string text)
        {
            // A GUID in the name keeps each source file apart from those of other tests; the files
            // are left in the temp folder.
            string sFile = Path.Combine(Path.GetTempPath(), "plugin" + Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(sFile, text);
            return sFile;
        }

        [Fact]
        public void CSharpPluginIsCompiledAndCreatedAndSurvivesExportAndInstall()
        {
            PluginConfigurations oPlugins = new PluginConfigurations();
            SourceConfiguration oSource = oPlugins.AddSource();
            oSource.FileName = WriteSource(".cs", "public class Upper : BrariZo.Tests.ITransform { public string Apply(string t) { return t.ToUpper(); } }");
            oSource.ClassName = "Upper";
            oPlugins.Add(oSource);

            // Index 0 is the configuration just added.
            Assert.Equal("ABC", ((ITransform)oPlugins[0].CreateInstance()).Apply("abc"));

            string sExported = Path.GetTempFileName();
            // Export's text is written as UTF-16 bytes (Encoding.Unicode), the file Install reads
            // here. Install adds the second entry, which is expected to be a SourceConfiguration
            // and is created through Run.
            File.WriteAllBytes(sExported, System.Text.Encoding.Unicode.GetBytes(oSource.Export()));
            oPlugins.Install(sExported);
            Assert.IsType<SourceConfiguration>(oPlugins[1]);
            Assert.Equal("XY", ((ITransform)oPlugins[1].Run()).Apply("xy"));
        }

        [Fact]
        public void BrokenCSharpSourceRaisesTheCompilersMessage()
        {
            SourceConfiguration oSource = new SourceConfiguration();
            oSource.FileName = WriteSource(".cs", "public class Broken { int x = ; }");
            oSource.ClassName = "Broken";

            ScriptEngineCompileException oError = Assert.Throws<ScriptEngineCompileException>(() => oSource.CreateInstance());
            // The message starts with the source path and a (line,column) position, as the
            // compiler prints it, followed by an "error CS" code.
            Assert.Contains(oSource.FileName + "(1,30)", oError.Message);
            Assert.Contains("error CS", oError.Message);
        }

        [Fact]
        public void VBScriptPluginExportsItsTypes()
        {
            ScriptConfiguration oScript = new ScriptConfiguration();
            oScript.FileName = WriteSource(".vbs", "Public Class Lower\n Implements BrariZo.Tests.ITransform\n Public Function Apply(t As String) As String Implements BrariZo.Tests.ITransform.Apply\n  Return LCase(t)\n End Function\nEnd Class\n");
            oScript.Language = Language.VBScript;
            // Without this reference the VB source could not name BrariZo.Tests.ITransform.
            oScript.AddReference(typeof(ITransform).Assembly.Location, "BrariZo.Tests");

            // The class name is not set by hand: it is the first type in the compiled script that
            // implements ITransform, and Lower is the only class in the source.
            oScript.ClassName = oScript.GetExportedTypes(typeof(ITransform))[0].Name;

            Assert.Equal("abc", ((ITransform)oScript.CreateInstance()).Apply("ABC"));
        }

        [Fact]
        public void JScriptRaisesCompileException()
        {
            ScriptConfiguration oScript = new ScriptConfiguration();
            oScript.FileName = WriteSource(".js", "class A {}");
            oScript.Language = Language.JavaScript;

            // Compiling the JavaScript source fails already in GetExportedTypes, before any class
            // name is set.
            Assert.Throws<ScriptEngineCompileException>(() => oScript.GetExportedTypes(typeof(object)));
        }
    }
}

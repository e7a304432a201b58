using System.Diagnostics;
using System.Reflection;
using System.Runtime.Loader;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using NPOI.XSSF.UserModel;

namespace ExcelConfigExport.Tests;

/// <summary>
/// A temporary working folder two levels below its root (the program logs to ../ and keeps
/// caches in ../../), with the shipped settings, workbooks made with NPOI, and the program run in
/// it as a process.
/// </summary>
public sealed class Workspace : IDisposable
{
    public readonly string Root;
    public readonly string Dir;

    public Workspace()
    {
        Root = Path.Combine(Path.GetTempPath(), "ece-" + Guid.NewGuid().ToString("N"));
        Dir = Path.Combine(Root, "p", "work");
        Directory.CreateDirectory(Path.Combine(Dir, "Excel"));
        foreach (string file in new[] { "ExcelConfigExport.xml", "LanguageMerge.json" })
            File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(Dir, file));
    }

    public string PathOf(string relative) => Path.Combine(Dir, relative);
    public string Read(string relative) => File.ReadAllText(PathOf(relative));
    public bool Exists(string relative) => File.Exists(PathOf(relative));
    public string ErrorLog => File.Exists(Path.Combine(Root, "p", "error.log")) ? File.ReadAllText(Path.Combine(Root, "p", "error.log")) : "";
    public string TraceLog => File.Exists(Path.Combine(Root, "p", "trace.log")) ? File.ReadAllText(Path.Combine(Root, "p", "trace.log")) : "";

    public void Setting(string name, string value)
    {
        string xml = Read("ExcelConfigExport.xml");
        int start = xml.IndexOf("<" + name + ">") + name.Length + 2;
        int end = xml.IndexOf("</" + name + ">");
        File.WriteAllText(PathOf("ExcelConfigExport.xml"), xml.Substring(0, start) + value + xml.Substring(end));
    }

    /// <summary>
    /// Writes a workbook: each sheet is a name and its rows; a row may be null (left out), a cell is
    /// a string ("=..." a formula), a number or null.
    /// </summary>
    public void Book(string relative, params (string Name, object[][] Rows)[] sheets)
    {
        string path = PathOf(relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using var book = new XSSFWorkbook();
        foreach (var (name, rows) in sheets)
        {
            var sheet = book.CreateSheet(name);
            for (int r = 0; r < rows.Length; r++)
            {
                if (rows[r] == null)
                    continue;
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] is string f && f.StartsWith('='))
                        row.CreateCell(c).SetCellFormula(f.Substring(1));
                    else if (rows[r][c] is string s)
                        row.CreateCell(c).SetCellValue(s);
                    else if (rows[r][c] != null)
                        row.CreateCell(c).SetCellValue(Convert.ToDouble(rows[r][c]));
                }
            }
        }

        XSSFFormulaEvaluator.EvaluateAllFormulaCells(book);
        using var stream = File.Create(path);
        book.Write(stream);
    }

    /// <summary>
    /// Runs ExcelConfigExport with the arguments in this folder; gives its console output.
    /// </summary>
    public string Run(params string[] args) => Run(out _, args);

    public string Run(out int exitCode, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ExcelConfigExport.dll"));
        foreach (string arg in args)
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        exitCode = process.ExitCode;
        return output + error.Result;
    }

    /// <summary>
    /// Compiles the .cs files of a generated Src folder with a fresh copy of Welritra, registers
    /// them (DescHelper.RegisterAll) with a GameConfigMgr started in this working folder, and gives
    /// the code and that GameConfigMgr.
    /// </summary>
    public (Assembly Code, dynamic Config) LoadServer(string srcFolder)
    {
        var trees = Directory.GetFiles(PathOf(srcFolder), "*.cs").Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f), path: f));
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
            .Where(p => !p.EndsWith("ExcelConfigExport.dll")).Select(p => MetadataReference.CreateFromFile(p));
        var compilation = CSharpCompilation.Create("Generated", trees, references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        using var image = new MemoryStream();
        var result = compilation.Emit(image);
        Assert.True(result.Success, string.Join("\n", result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
        image.Position = 0;
        var context = new ServerContext();
        Assembly code = context.LoadFromStream(image);
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = Dir;
        try
        {
            code.GetType("DescHelper").GetMethod("RegisterAll").Invoke(null, null);
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }

        Type config = context.LoadFromAssemblyName(new AssemblyName("Welritra")).GetType("Welritra.GameConfigMgr");
        return (code, config.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null));
    }

    public static dynamic Mgr(Assembly code, string table) => code.GetType(table + "Mgr").GetField("Instance").GetValue(null);

    // gives the generated code its own Welritra, so each load has its own GameConfigMgr
    sealed class ServerContext : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name) =>
            name.Name == "Welritra" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Welritra.dll")) : null;
    }

    public void Dispose()
    {
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

/*
 * Calls the program's entry point in-process with command-line arguments, captures what it writes
 * to the console, and checks the JSON table and the .tree.json tree it writes. Each test gets its
 * own temporary folder, made by the constructor and deleted with all its contents by Dispose. The
 * tree file sits beside the target, named as the target without a .json extension plus .tree.json,
 * as the last test checks with a target that has no extension. Table rows are picked out by the
 * file name of their "File Path".
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace model_reader.Tests
{
    /// <summary>
    /// Runs the program's entry point on the sample assembly in stubs/sample/. The tests share the
    /// console, so they stay in this one class, which xunit runs one test at a time.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Expects the sample model files to be copied beside the test assembly, in a sample
        /// folder.
        /// </summary>
        private static readonly string Source = Path.Combine(AppContext.BaseDirectory, "sample", "Frame.SLDASM");
        /// <summary>
        /// xunit makes a new instance for each test, so the Guid gives every test a folder of its
        /// own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "model-reader-" + Guid.NewGuid());

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive, so files and the x.json subfolder made by the last test go too.
            Directory.Delete(folder, true);
        }

        private static string Run(params string[] args)
        {
            // Console output is process-wide, so the old writer is kept and put back in finally
            // even if the entry point throws.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The entry point takes one string[] parameter, so args is wrapped as the single
                // element of the argument array.
                typeof(TreeItem).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static JObject Row(JArray table, string fileName)
        {
            // Single throws on no match or on several, so this also checks that each file appears
            // once.
            return (JObject)table.Single(r => Path.GetFileName((string)r["File Path"]) == fileName);
        }

        [Fact]
        public void MissingSourceFailsToParseAndWritesNothing()
        {
            var target = Path.Combine(folder, "out.json");

            var output = Run("--target", target);

            Assert.Contains("<<Error::Failed to parse command-line arguments.>>", output);
            // Argument parsing fails before anything is written, so the folder stays empty.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void ExportsTableOfUniqueDocuments()
        {
            var target = Path.Combine(folder, "out.json");

            var output = Run("-s", Source, "-t", target);

            Assert.Contains("<<Info::Serialized to " + target + ">>", output);
            var table = JArray.Parse(File.ReadAllText(target));
            // top assembly first; Bracket once though used twice; the suppressed Spacer and the
            // IC~~ Cover left out
            Assert.Equal(new[] { "Frame.SLDASM", "Bracket.SLDPRT", "Rail.SLDASM", "Plate.SLDPRT" },
                table.Select(r => Path.GetFileName((string)r["File Path"])));
            var frame = Row(table, "Frame.SLDASM");
            Assert.Equal("Zinc", (string)frame["Finish"]);
            Assert.Equal("FR-100", (string)frame["PartNo"]);
            Assert.Equal("Zinc", (string)frame["Coating"]);
            // JObject's indexer gives null for a missing key, so this checks that the row has no
            // Note column at all.
            Assert.Null(frame["Note"]);
            var bracket = Row(table, "Bracket.SLDPRT");
            Assert.Equal("BR-300", (string)bracket["PartNo"]);
            Assert.Equal("Bracket", (string)bracket["Description"]);
        }

        [Fact]
        public void ExportsTreeBesideTable()
        {
            var target = Path.Combine(folder, "out.json");

            Run("--source", Source, "--target", target);

            var tree = JObject.Parse(File.ReadAllText(Path.Combine(folder, "out.tree.json")));
            Assert.Equal(new[] { "Default", "Painted", "Global" },
                ((JObject)tree["Configurations"]).Properties().Select(p => p.Name));
            var root = tree["root"];
            Assert.Equal("Frame.SLDASM", (string)root["Name"]);
            Assert.Equal("Default", (string)root["activeConfiguration"]);
            Assert.Equal("FR", (string)root["Properties"]["Global"]["PartNo"]);
            // the equation with two '=' is left out
            Assert.Equal(JObject.Parse("{ 'D1@Sketch1': 10.0, 'Width': 50.0 }"), root["Equations"]);
            Assert.Equal(12.5, (double)root["Mass"]["Mass"]);
            Assert.Equal(0.3, (double)root["Mass"]["CenterOfMassZ"]);
            Assert.Equal("6061 Alloy", (string)root["Material"]["Rail-1/Plate-1"]);
            // Unlike the table, the tree keeps every top-level component in listed order,
            // including the suppressed Spacer and the Cover.
            Assert.Equal(new[] { "Bracket-1", "Bracket-2", "Rail-1", "Spacer-1", "Cover-1" },
                root["Children"].Select(c => (string)c["Name"]));

            var bracket = root["Children"][0];
            Assert.Equal(0.1, (double)bracket["Box"]["MaxX"]);
            Assert.Equal("steel.sldmat", (string)bracket["Material"]["Materials"]);
            Assert.Equal("Fillet | Extrusion", (string)bracket["States"]["features"]);
            Assert.Equal("40 12", (string)bracket["States"]["errors"]);
            Assert.Equal("True False", (string)bracket["States"]["warnings"]);

            // Single also checks that Rail-1 has exactly one child.
            var plate = root["Children"][2]["Children"].Single();
            Assert.Equal("Rail-1/Plate-1", (string)plate["Name"]);
            Assert.Equal((string)root["Children"][2]["Path"], (string)plate["Parent"]);
            Assert.Equal("PL-400", (string)plate["Properties"]["Default"]["PartNo"]);

            var spacer = root["Children"][3];
            Assert.True((bool)spacer["IsSuppressed"]);
            // A suppressed component's entries are present but hold JSON null, unlike the missing
            // key checked for Note.
            Assert.Equal(JTokenType.Null, spacer["Properties"].Type);
            Assert.Equal(JTokenType.Null, spacer["Mass"].Type);
        }

        [Fact]
        public void SwitchesConfiguration()
        {
            var target = Path.Combine(folder, "out.json");

            var output = Run("-s", Source, "-t", target, "-c", "Painted");

            Assert.Contains("<<Info::Changed Configuration: Painted>>", output);
            var frame = Row(JArray.Parse(File.ReadAllText(target)), "Frame.SLDASM");
            Assert.Equal("FR-100-P", (string)frame["PartNo"]);
            Assert.Equal("Red", (string)frame["Finish"]);
            var tree = JObject.Parse(File.ReadAllText(Path.Combine(folder, "out.tree.json")));
            Assert.Equal("Painted", (string)tree["root"]["activeConfiguration"]);
        }

        [Fact]
        public void MissingConfigurationWarnsAndExportsToTargetWithoutJson()
        {
            // a folder named like a .json file, and a target without the extension
            var target = Path.Combine(folder, "x.json", "out");
            // The target's folder is made first, so only the odd naming is under test.
            Directory.CreateDirectory(Path.GetDirectoryName(target));

            var output = Run("-s", Source, "-t", target, "-c", "Missing");

            Assert.Contains("<<Warn::Failed to change configuration " + Source + " : Missing>>", output);
            var frame = Row(JArray.Parse(File.ReadAllText(target)), "Frame.SLDASM");
            // With the configuration unchanged, the default values are exported.
            Assert.Equal("FR-100", (string)frame["PartNo"]);
            var tree = JObject.Parse(File.ReadAllText(Path.Combine(folder, "x.json", "out.tree.json")));
            Assert.Equal("Default", (string)tree["root"]["activeConfiguration"]);
        }
    }
}

// Stand-in for the SolidWorks API (SolidWorks.Interop.sldworks), which needs SolidWorks running on
// Windows. It holds only the members that model-reader calls and reads model files of its own: a
// small JSON file per part or assembly (see stubs/sample/). Documents opened together share one
// ModelDoc2 per file path.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xarial.XCad.SolidWorks.Documents;

namespace SolidWorks.Interop.sldworks
{
    public enum swDocumentTypes_e
    {
        swDocPART = 1,
        swDocASSEMBLY = 2
    }

    /// <summary>
    /// The content of one model file.
    /// </summary>
    internal class ModelFile
    {
        public swDocumentTypes_e Type { get; set; }
        /// <summary>
        /// Custom properties by configuration; the first configuration is active when the file opens.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Configurations { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public string[] Equations { get; set; } = new string[0];
        public string Material { get; set; }
        public string Database { get; set; }
        public MassProperty Mass { get; set; }
        public WhatsWrongEntry[] WhatsWrong { get; set; } = new WhatsWrongEntry[0];
        public ComponentEntry[] Components { get; set; } = new ComponentEntry[0];
    }

    internal class WhatsWrongEntry
    {
        public string Feature { get; set; }
        public int Error { get; set; }
        public bool Warning { get; set; }
    }

    internal class ComponentEntry
    {
        public string Name { get; set; }
        /// <summary>
        /// Relative to the folder of the file that lists the component.
        /// </summary>
        public string Path { get; set; }
        public bool Suppressed { get; set; }
        public double[] Box { get; set; }
    }

    public class ModelDoc2
    {
        private readonly string path;
        private readonly List<Configuration> configurations;
        internal readonly ModelFile File;
        internal readonly CustomPropertyManager FileProperties;
        /// <summary>
        /// The documents opened with this one, by full path.
        /// </summary>
        internal readonly Dictionary<string, ModelDoc2> Session;
        internal SwDocument XDocument;

        internal ModelDoc2(string path, ModelFile file, Dictionary<string, ModelDoc2> session)
        {
            this.path = path;
            File = file;
            Session = session;
            // configName is ignored in this stub, which gives the file's one material for every
            // configuration; SolidWorks gives the material of the named configuration.
            FileProperties = new CustomPropertyManager(file.Properties, null);
            configurations = file.Configurations
                .Select(c => new Configuration(c.Key, new CustomPropertyManager(c.Value, FileProperties)))
                .ToList();
            ConfigurationManager = new ConfigurationManager { ActiveConfiguration = configurations[0] };
            Extension = new ModelDocExtension(this);
        }

        internal static ModelDoc2 Open(string path)
        {
            return Load(System.IO.Path.GetFullPath(path), new Dictionary<string, ModelDoc2>());
        }

        internal static ModelDoc2 Load(string path, Dictionary<string, ModelDoc2> session)
        {
            if (!session.TryGetValue(path, out var doc))
            {
                var file = JsonConvert.DeserializeObject<ModelFile>(System.IO.File.ReadAllText(path));
                doc = file.Type == swDocumentTypes_e.swDocASSEMBLY
                    ? new AssemblyModel(path, file, session)
                    : new PartModel(path, file, session);
                session[path] = doc;
            }
            return doc;
        }

        public ConfigurationManager ConfigurationManager { get; }
        public ModelDocExtension Extension { get; }

        public new int GetType() => (int)File.Type;
        public string GetPathName() => path;
        public string GetTitle() => System.IO.Path.GetFileName(path);
        public EquationMgr GetEquationMgr() => new EquationMgr(File.Equations);
        public object GetConfigurationNames() => configurations.Select(c => c.Name).ToArray();
        public object GetConfigurationByName(string name) => configurations.FirstOrDefault(c => c.Name == name);

        public bool ShowConfiguration2(string name)
        {
            var config = configurations.FirstOrDefault(c => c.Name == name);
            if (config == null)
                return false;
            ConfigurationManager.ActiveConfiguration = config;
            return true;
        }
    }

    public interface PartDoc
    {
        string GetMaterialPropertyName2(string configName, out string database);
    }

    public interface AssemblyDoc
    {
        object GetComponents(bool toplevelOnly);
    }

    internal class PartModel : ModelDoc2, PartDoc
    {
        internal PartModel(string path, ModelFile file, Dictionary<string, ModelDoc2> session) : base(path, file, session) { }

        public string GetMaterialPropertyName2(string configName, out string database)
        {
            database = File.Database;
            return File.Material;
        }
    }

    internal class AssemblyModel : ModelDoc2, AssemblyDoc
    {
        private Component2[] components;

        internal AssemblyModel(string path, ModelFile file, Dictionary<string, ModelDoc2> session) : base(path, file, session) { }

        /// <summary>
        /// Makes the components of one use of this assembly; names are prefixed with the name of
        /// the component that uses it, as in "Rail-1/Plate-1".
        /// </summary>
        internal Component2[] CreateComponents(string prefix)
        {
            var folder = System.IO.Path.GetDirectoryName(GetPathName());
            return File.Components.Select(c => new Component2(c, folder, prefix, Session)).ToArray();
        }

        internal Component2[] Components => components ??= CreateComponents("");

        public object GetComponents(bool toplevelOnly)
        {
            return toplevelOnly ? Components : Component2.Flatten(Components).ToArray();
        }
    }

    public class Component2
    {
        private readonly ComponentEntry entry;
        private readonly string path;
        private readonly ModelDoc2 model;
        internal readonly Component2[] Children;

        internal Component2(ComponentEntry entry, string folder, string prefix, Dictionary<string, ModelDoc2> session)
        {
            this.entry = entry;
            Name2 = prefix + entry.Name;
            path = Path.GetFullPath(Path.Combine(folder, entry.Path));
            // a suppressed component is not loaded
            model = entry.Suppressed ? null : ModelDoc2.Load(path, session);
            Children = model is AssemblyModel assembly ? assembly.CreateComponents(Name2 + "/") : new Component2[0];
        }

        internal static IEnumerable<Component2> Flatten(IEnumerable<Component2> components)
        {
            return components.SelectMany(c => Flatten(c.Children).Prepend(c));
        }

        public string Name2 { get; }
        public string GetPathName() => path;
        public bool IsSuppressed() => entry.Suppressed;
        public object GetModelDoc2() => model;
        public object GetChildren() => Children;
        /// <summary>
        /// Both arguments are ignored in this stub, which gives the box stored in the model file;
        /// SolidWorks computes the box from the geometry, with or without reference geometry and
        /// tight or not as asked.
        /// </summary>
        public object GetBox(bool includeRefGeometry, bool tight) => entry.Box;
    }

    public class ModelDocExtension
    {
        private readonly ModelDoc2 doc;

        internal ModelDocExtension(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        public int GetWhatsWrongCount() => doc.File.WhatsWrong.Length;

        public bool GetWhatsWrong(out object Features, out object ErrorCodes, out object Warnings)
        {
            var entries = doc.File.WhatsWrong;
            Features = entries.Select(e => new Feature(e.Feature)).ToArray();
            ErrorCodes = entries.Select(e => e.Error).ToArray();
            Warnings = entries.Select(e => e.Warning).ToArray();
            return entries.Length > 0;
        }

        /// <summary>
        /// This stub gives the values read from the model file, the same object on every call;
        /// SolidWorks computes mass properties from the model's geometry.
        /// </summary>
        public MassProperty CreateMassProperty() => doc.File.Mass;

        /// <summary>
        /// "" gives the file-level properties, a configuration name that configuration's.
        /// </summary>
        public CustomPropertyManager get_CustomPropertyManager(string configName)
        {
            if (configName == "")
                return doc.FileProperties;
            return ((Configuration)doc.GetConfigurationByName(configName)).CustomPropertyManager;
        }
    }

    public class Feature
    {
        private readonly string typeName;

        internal Feature(string typeName)
        {
            this.typeName = typeName;
        }

        public string GetTypeName2() => typeName;
    }

    public class MassProperty
    {
        public double Mass { get; set; }
        public double Density { get; set; }
        public double Volume { get; set; }
        public double SurfaceArea { get; set; }
        public double[] CenterOfMass { get; set; }
    }

    public class EquationMgr
    {
        internal EquationMgr(string[] equations)
        {
            Equation = equations;
        }

        public string[] Equation { get; }

        public int GetCount() => Equation.Length;

        /// <summary>
        /// Works out the text after the first '=' as arithmetic.
        /// </summary>
        public double get_Value(int index)
        {
            var equation = Equation[index];
            return Convert.ToDouble(new DataTable().Compute(equation.Substring(equation.IndexOf('=') + 1), null));
        }
    }

    public class ConfigurationManager
    {
        public Configuration ActiveConfiguration { get; internal set; }
    }

    public interface IConfiguration
    {
        CustomPropertyManager CustomPropertyManager { get; }
    }

    public class Configuration : IConfiguration
    {
        internal Configuration(string name, CustomPropertyManager properties)
        {
            Name = name;
            CustomPropertyManager = properties;
        }

        public string Name { get; }
        public CustomPropertyManager CustomPropertyManager { get; }
    }

    public interface ICustomPropertyManager
    {
        object GetNames();
        string Get(string name);
        bool Get4(string name, bool useCached, out string valOut, out string resolvedValOut);
    }

    public class CustomPropertyManager : ICustomPropertyManager
    {
        private readonly Dictionary<string, string> values;
        private readonly CustomPropertyManager fileProperties;

        /// <summary>
        /// fileProperties, where given, are looked up by a $PRP reference that these values lack.
        /// </summary>
        internal CustomPropertyManager(Dictionary<string, string> values, CustomPropertyManager fileProperties)
        {
            this.values = values;
            this.fileProperties = fileProperties;
        }

        internal IEnumerable<string> Names => values.Keys;

        public object GetNames() => values.Count == 0 ? null : values.Keys.ToArray();

        public string Get(string name) => values.TryGetValue(name, out var value) ? value : "";

        /// <summary>
        /// useCached is ignored in this stub, as values are always read from the dictionary.
        /// </summary>
        public bool Get4(string name, bool useCached, out string valOut, out string resolvedValOut)
        {
            valOut = Get(name);
            resolvedValOut = Resolve(name);
            return values.ContainsKey(name);
        }

        /// <summary>
        /// The value with each $PRP:"Name" replaced by that property's value.
        /// </summary>
        internal string Resolve(string name)
        {
            // Only $PRP references are resolved in this stub; SolidWorks also resolves other
            // linked values in property text, such as mass or material links.
            return Regex.Replace(Get(name), "\\$PRP:\"([^\"]*)\"", m =>
                values.ContainsKey(m.Groups[1].Value) || fileProperties == null
                    ? Get(m.Groups[1].Value)
                    : fileProperties.Get(m.Groups[1].Value));
        }
    }

    public interface IDocumentSpecification
    {
        bool ReadOnly { get; set; }
    }

    internal class DocumentSpecification : IDocumentSpecification
    {
        internal string FileName;
        public bool ReadOnly { get; set; }
    }

    public class SldWorks
    {
        /// <summary>
        /// Setting this has no effect in this stub; in SolidWorks it shows or hides the application
        /// window.
        /// </summary>
        public bool Visible { get; set; }
        public object GetOpenDocSpec(string fileName) => new DocumentSpecification { FileName = fileName };
        /// <summary>
        /// The ReadOnly flag of the specification is not used by this stub, and a missing or
        /// unreadable file throws rather than giving null with an error code as SolidWorks does.
        /// </summary>
        public ModelDoc2 OpenDoc7(IDocumentSpecification spec) => ModelDoc2.Open(((DocumentSpecification)spec).FileName);
        /// <summary>
        /// Empty in this stub; SolidWorks closes the application.
        /// </summary>
        public void ExitApp() { }
    }
}

/*
 * Reads a SolidWorks assembly and writes two JSON files describing it. Main parses the arguments
 * into Options and hands them to Run, which opens the source in a background SolidWorks session
 * and tries to activate the requested configuration. Run then writes one table row per distinct
 * document, with its custom properties, to the target path. Next it calls TreeMeta on the same
 * open model, which nests the components with their properties, equations, mass, material,
 * bounding box and rebuild errors and writes them beside the target. The model must stay open
 * until TreeMeta returns, and the source must be an assembly, since several steps cast it to one.
 */
using CommandLine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xarial.XCad;
using Xarial.XCad.Documents;
using Xarial.XCad.Documents.Enums;
using Xarial.XCad.SolidWorks;

namespace model_reader
{
    class Program
    {

        /// <summary>
        /// One entry in the flat component list: the instance name, the path of its model file and
        /// whether that instance is suppressed.
        /// </summary>
        public class ComponentData
        {
            public string Name { get; set; }
            public string Path { get; set; }
            public bool IsSuppressed { get; set; }
        }

        /// <summary>
        /// The list starts empty, so an assembly with no components still serializes as an empty
        /// array rather than null.
        /// </summary>
        public class AssemblyData
        {
            public List<ComponentData> Components { get; set; } = new List<ComponentData>();
        }

        /// <summary>
        /// Returns null for a null document. For a part, the result has two keys: Material holds
        /// the material name and Materials holds the database it comes from. For an assembly, it
        /// has one key per component at any depth whose model is a part, keyed by component name.
        /// Any other document type gives an empty dictionary. An exception is logged, and whatever
        /// was gathered before it is returned.
        /// </summary>
        public static Dictionary<string, string> GetPhysicalMaterials(ModelDoc2 modelDoc)
        {
            if (modelDoc == null)
                return null;
            Dictionary<string, string> materialProps = new Dictionary<string, string>();
            try
            {
                if (modelDoc.GetType() == (int)swDocumentTypes_e.swDocPART)
                {
                    var partDoc = (PartDoc)modelDoc;
                    var material = partDoc.GetMaterialPropertyName2("", out string database);
                    materialProps["Material"] = material;
                    materialProps["Materials"] = database;
                }
                else if (modelDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                {
                    var assemblyDoc = (AssemblyDoc)modelDoc;

                    // Passing false asks for components at every level, not only the top one, so
                    // parts inside subassemblies are included too.
                    var the_Components = (object[])assemblyDoc.GetComponents(false);
                    foreach (Component2 component in the_Components)
                    {
                        var subModelDoc = (ModelDoc2)component.GetModelDoc2();
                        // A component with no model document, or whose model is not a part, adds
                        // nothing to the result.
                        if (subModelDoc != null && subModelDoc.GetType() == (int)swDocumentTypes_e.swDocPART)
                        {
                            var partDoc = (PartDoc)subModelDoc;
                            var material = partDoc.GetMaterialPropertyName2("", out string database);
                            materialProps[component.Name2] = material;
                        }
                    }
                }


            }
            catch (Exception e)
            {
                Console.WriteLine($"Error retrieving material: {modelDoc.GetPathName()} : {e.Message}");
            }
            return materialProps;
        }

        /// <summary>
        /// Collects the rebuild problems reported for the document. When the count is zero the
        /// result is empty. Otherwise it has four keys: wrong holds the count, errors and warnings
        /// each hold one space-separated value per reported item, and features holds the affected
        /// features' type names joined with " | ". For example, two reported items give two codes,
        /// two True/False values and two type names. Exceptions are logged and the partial
        /// dictionary is returned.
        /// </summary>
        public static Dictionary<string, string> GetStates(ModelDoc2 modelDoc)
        {
            var states = new Dictionary<string, string>();
            try
            {
                var docExt = modelDoc.Extension;
                var wrongs = docExt.GetWhatsWrongCount();
                if (wrongs > 0)
                {
                    // The three arrays are parallel: position i in each describes the same
                    // reported item, which is why they are joined in the same order.
                    var result = docExt.GetWhatsWrong(out object Features, out object ErrorCodes, out object Warnings);

                    var features = (object[])Features;
                    var errors = (int[])ErrorCodes;
                    var warnings = (bool[])Warnings;

                    states["wrong"] = wrongs.ToString();
                    states["errors"] = string.Join(" ", errors);
                    states["warnings"] = string.Join(" ", warnings);

                    var feats = new List<string>();
                    for (int i = 0; i < features.Length; i++)
                    {
                        // Each entry is a feature object; only its type name is kept, not the
                        // feature's own name.
                        var feat = (Feature)features[i];
                        feats.Add(feat.GetTypeName2());
                    }
                    states["features"] = string.Join(" | ", feats);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error retrieving states: {modelDoc.GetPathName()} : {e.Message}");
            }
            return states;
        }

        public static Dictionary<string, string> GetLaserParts(ModelDoc2 modelDoc)
        {
            var states = new Dictionary<string, string>();
    
            return states;
        }

        /// <summary>
        /// Returns null for a null document. Otherwise it returns mass, density, volume, surface
        /// area and the three center-of-mass coordinates, all read from a mass property object
        /// created from the document. If any read throws, the keys set before it stay and the rest
        /// are missing.
        /// </summary>
        public static Dictionary<string, double> GetMassProperties(ModelDoc2 modelDoc)
        {
            if (modelDoc == null)
                return null;
            Dictionary<string, double> massProperties = new Dictionary<string, double>();
            try
            {
                MassProperty mProp = modelDoc.Extension.CreateMassProperty();

                massProperties["Mass"] = mProp.Mass;
                massProperties["Density"] = mProp.Density;
                massProperties["Volume"] = mProp.Volume;
                massProperties["SurfaceArea"] = mProp.SurfaceArea;

                // The center of mass comes back as an array whose first three entries are X, Y and
                // Z.
                double[] centerOfMass = (double[])mProp.CenterOfMass;
                massProperties["CenterOfMassX"] = centerOfMass[0];
                massProperties["CenterOfMassY"] = centerOfMass[1];
                massProperties["CenterOfMassZ"] = centerOfMass[2];


            }
            catch (Exception e)
            {
                Console.WriteLine($"Error retrieving mass properties: {modelDoc.GetPathName()} : {e.Message}");
            }
            return massProperties;
        }

        /// <summary>
        /// Reads the component's box as six numbers, the minimum corner followed by the maximum
        /// corner, and maps them to MinX through MaxZ. Returns null for a null component, for a
        /// null or DBNull box, and on an exception. An array of any other length gives an empty
        /// dictionary instead, so callers see null and empty as different outcomes.
        /// </summary>
        public static Dictionary<string, double> GetBoundingBox(Component2 component)
        {
            if (component == null)
                return null;
            try
            {
                var boundingBox = new Dictionary<string, double>();

                // Retrieve the bounding box for the body
                var bbox = component.GetBox(false, false);
                // The box can come back as null or as DBNull. Neither can be cast to a double
                // array, so both fall through to the null return at the end.
                if (bbox != null && !DBNull.Value.Equals(bbox))
                {
                    var bounds = (double[])bbox;
                    if (bounds == null || bounds.Length != 6)
                    {
                        Console.WriteLine("Failed to retrieve the bounding box.");
                        return boundingBox;
                    }

                    boundingBox["MinX"] = bounds[0];
                    boundingBox["MinY"] = bounds[1];
                    boundingBox["MinZ"] = bounds[2];
                    boundingBox["MaxX"] = bounds[3];
                    boundingBox["MaxY"] = bounds[4];
                    boundingBox["MaxZ"] = bounds[5];
                    return boundingBox;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error retrieving bounding box: {component.GetPathName()} : {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// Maps each equation's name to its evaluated value. An equation is kept only when
        /// splitting on '=' gives exactly two parts, so text with a second '=' is left out. The
        /// value comes from the manager, not from the right-hand text, and a later equation with
        /// the same name overwrites an earlier one. Returns null for a null document; on an
        /// exception, the pairs read so far are returned.
        /// </summary>
        public static Dictionary<string, double> GetEquations(ModelDoc2 modelDoc)
        {
            if (modelDoc == null)
                return null;
            Dictionary<string, double> equations = new Dictionary<string, double>();
            try
            {
                var eqMgr = modelDoc.GetEquationMgr();

                int numEquations = eqMgr.GetCount();
                for (int i = 0; i < numEquations; i++)
                {
                    string equation = eqMgr.Equation[i];
                    string[] parts = equation.Split('=');
                    if (parts.Length == 2)
                    {
                        string name = parts[0].Trim();
                        // use the text before the = or between the first set of quotes as the name
                        string pattern = "\"([^\"]*)\"";
                        Regex regex = new Regex(pattern);
                        // For the equation "D1@Sketch1" = 25, the trimmed left side still has its
                        // quotes. The regex captures D1@Sketch1 without them, and that becomes the
                        // key. An unquoted left side such as Width is used as it stands.
                        Match match = regex.Match(name);
                        if (match.Success)
                        {
                            name = match.Groups[1].Value;
                        }
                        double value = eqMgr.get_Value(i);
                        equations[name] = value;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error retrieving equations: {modelDoc.GetPathName()} : {e.Message}");
            }
            return equations;
        }

        /// <summary>
        /// Builds one TreeItem per non-null component and appends it to parentList in input order.
        /// It recurses depth-first into each component's children before the item itself is added.
        /// Per-model data is filled only when the component has a model document; otherwise those
        /// dictionaries stay null, while name, path and suppression are still set.
        /// </summary>
        private static void TraverseComponents(object[] components, List<TreeItem> parentList, Options options)
        {
            foreach (Component2 component in components)
            {
                if (component == null)
                    continue;

                var item = new TreeItem
                {
                    Name = component.Name2,
                    Path = component.GetPathName(),
                    IsSuppressed = component.IsSuppressed(),

                };
                var model = (ModelDoc2)component.GetModelDoc2();
                if (model != null)
                {
                    // Each of these helpers catches its own exceptions, so a failure in one still
                    // leaves the others filled.
                    item.Properties = getProperties2(model);
                    item.Equations = GetEquations(model);
                    item.Mass = GetMassProperties(model);
                    item.Material = GetPhysicalMaterials(model);
                    // The box is read from the component instance, unlike the other values, which
                    // come from its model document.
                    item.Box = GetBoundingBox(component);
                    item.States = GetStates(model);
                }


                var children = (object[])component.GetChildren();
                if (children != null && children.Length > 0)
                {
                    var childList = new List<TreeItem>();
                    TraverseComponents(children, childList, options);
                    item.Children = childList;
                    // Parent stores the parent's path string rather than a reference, so the
                    // nested structure serializes without a cycle. It can only be set once the
                    // child items have been built.
                    foreach (var _child in childList)
                    {
                        _child.Parent = item.Path;
                    }
                }

                parentList.Add(item);
            }
        }



        /// <summary>
        /// Produces a flat list of components at every depth.
        /// </summary>
        public static AssemblyData GetAssemblyData(AssemblyDoc swAssembly)
        {
            var assemblyData = new AssemblyData();
            
            // Passing false returns components at every depth, so a part used three times gives
            // three entries, and the nesting is not recorded.
            var components = (object[])swAssembly.GetComponents(false);
            foreach (Component2 c in components)
            {
                var data = new ComponentData
                {
                    Name = c.Name2,
                    Path = c.GetPathName(),
                    IsSuppressed = c.IsSuppressed()
                };
                assemblyData.Components.Add(data);
            }

            return assemblyData;
        }
        /// <summary>
        /// Reads every custom property of one configuration and stores the resolved value that Get4
        /// returns, keyed by property name. A null name array gives an empty dictionary. Exceptions
        /// are not caught here and reach the caller.
        /// </summary>
        private static Dictionary<string, string> GetCustomProperties(IConfiguration configuration)
        {
            Dictionary<string, string> _p = new Dictionary<string, string>();
            ICustomPropertyManager swCPM = configuration.CustomPropertyManager;
            var pNames = swCPM.GetNames() as object[];
            if (pNames != null)
            {
                foreach (var pName in pNames)
                {
                    var tmp = pName.ToString();
                    var v = swCPM.Get(tmp).ToString();
                    string resolvedVal = "";
                    string valOut = "";
                    swCPM.Get4(tmp, false, out valOut, out resolvedVal);
                    _p.Add(tmp, resolvedVal);
                }
            }
            return _p;
        }
        
        /// <summary>
        /// Returns null for a null model. Otherwise it maps each configuration name to that
        /// configuration's resolved custom properties, plus a Global entry for the file-level
        /// properties. The two passes have separate catches, so a failure while reading
        /// configurations still lets the file-level pass run. A failure in either pass keeps
        /// whatever entries were added before it.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> getProperties2(ModelDoc2 swModel)
        {
            if (swModel == null)
                return null;
            Dictionary<string, Dictionary<string, string>> _p = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                object[] configNames;
                string configName;
                Configuration _config;

                configNames = (object[])swModel.GetConfigurationNames();

                foreach (var _n in configNames)
                {
                    configName = (string)_n;
                    _config = (Configuration)swModel.GetConfigurationByName(configName);
                    var _props = GetCustomProperties(_config);
                    _p.Add(configName, _props);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error retrieving properties2: {swModel.GetPathName()} : {e.Message}");
            }

            try
            {
                // An empty configuration name selects the file-level property manager. Unlike the
                // configuration pass, values here come from Get rather than from the resolved
                // output of Get4.
                var swCustProps = swModel.Extension.get_CustomPropertyManager("");
                var data = (string[])swCustProps.GetNames();
                // The Global entry is added before it is filled, so properties read before an
                // exception still appear in it.
                if (data != null)
                {
                    Dictionary<string, string> cprop = new Dictionary<string, string>();
                    _p.Add("Global", cprop);
                    foreach (var _n in data)
                    {
                        var tmp = _n.ToString();
                        var v = swCustProps.Get(tmp).ToString();
                        cprop.Add(tmp, v);

                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error retrieving properties2 : {swModel.GetPathName()} : {e.Message}");
            }

            return _p;
        }

        /// <summary>
        /// Builds the root node for the whole assembly and its nested children. The cast sits
        /// outside the try, so a non-assembly document throws to the caller. Failures inside the
        /// try are logged, and the partly filled root is still returned. The root carries no box,
        /// parent or suppression flag.
        /// </summary>
        private static TreeItem CreateAssemblyTreeJson(ModelDoc2 swModel, Options options)
        {
            var assembly = (AssemblyDoc)swModel;

            var root = new TreeItem();
            try
            {
                root.Name = swModel.GetTitle();
                root.Path = swModel.GetPathName();
                root.Properties = getProperties2(swModel);
                root.Equations = GetEquations(swModel);
                root.Mass = GetMassProperties(swModel);
                root.Material = GetPhysicalMaterials(swModel);
                root.States = GetStates(swModel);


                // get the current configuration
                var configmgr = swModel.ConfigurationManager;
                // In Run, this is the configuration that ShowConfiguration2 activated, when that
                // call succeeded.
                var config = configmgr.ActiveConfiguration;
                root.activeConfiguration = config.Name;

                var childList = new List<TreeItem>();
                // Only top-level components are requested here. Deeper levels come from
                // GetChildren inside TraverseComponents, which is what produces the nesting.
                var components = (object[])assembly.GetComponents(true);
                TraverseComponents(components, childList, options);
                root.Children = childList;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error CreateAssemblyTreeJson: {swModel.GetPathName()} : {e.Message}");
            }
            return root;
        }

        /// <summary>
        /// Shape of the tree JSON: the flat component list, the nested root, and the top document's
        /// custom properties grouped by configuration.
        /// </summary>
        public class Tree
        {
            public AssemblyData assembly;
            public TreeItem root;
            public Dictionary<string, Dictionary<string, string>> Configurations { get; set; }
        }

        static private Tree TreeMeta(ModelDoc2 swModel, Options options)
        {
            // Writes next to the table output, with its extension changed: "out.json", "out" and
            // "out.txt" all give "out.tree.json".
            string _target = Path.ChangeExtension(options.Target, ".tree.json");
            // The cast throws for a non-assembly before anything is written, and the exception
            // propagates out of Run.
            var assembly = (AssemblyDoc)swModel;
            AssemblyData assemblyData = GetAssemblyData(assembly);

            var treeData = new Tree();
            treeData.root = CreateAssemblyTreeJson(swModel, options);
            treeData.assembly = assemblyData;
            // Configurations and root.Properties both come from getProperties2 on the same model,
            // so they hold the same data.
            treeData.Configurations = getProperties2(swModel);
            // Write failures are logged rather than thrown, so Run still goes on to close the
            // document and the application.
            try
            {
                var serializedData = JsonConvert.SerializeObject(treeData, Newtonsoft.Json.Formatting.Indented, new StringEnumConverter());
                File.WriteAllText(_target, serializedData);
                Console.WriteLine("<<Info::Serialized Tree to {0}>>", _target);
            }
            catch (Exception ex)
            {
                Console.WriteLine("<<Error::Error - Writing JSON : {0}>>", ex.Message);
            }

            return treeData;
        }

        /// <summary>
        /// Drives SolidWorks through its COM ProgID instead of xCAD. It starts an instance, hides
        /// it and opens the source read-only. It then writes the root tree and the flat list
        /// straight to Target, without the .tree.json renaming and leaving Configurations unset.
        /// </summary>
        static private void RunTree(Options options)
        {

            SldWorks swApp = null;
            ModelDoc2 swModel = null;
            string _src = options.Source;
            string _target = options.Target;
            try
            {
                swApp = Activator.CreateInstance(Type.GetTypeFromProgID("SldWorks.Application")) as SldWorks;
                swApp.Visible = false;
                // Open the file
                IDocumentSpecification swDocSpec = swApp.GetOpenDocSpec(_src) as IDocumentSpecification; //default as IDocumentSpecification
                // Read-only is set here directly; the flags option plays no part in this route.
                swDocSpec.ReadOnly = true;
                swModel = swApp.OpenDoc7(swDocSpec);
                // OpenDoc7 gives null when the document cannot be opened, and the application is
                // shut down before returning.
                if (swModel == null)
                {
                    Console.WriteLine("Error - Reading Model: " + _src);
                    swApp.ExitApp();
                    return;
                }

                // From here on the document is treated as an assembly; a part makes this cast
                // throw and lands in the outer catch.
                var assembly = (AssemblyDoc)swModel;
                AssemblyData assemblyData = GetAssemblyData(assembly);


                var treeData = new Tree();
                treeData.root = CreateAssemblyTreeJson(swModel, options);
                treeData.assembly = assemblyData;



                try
                {
                    Console.WriteLine("Serialize to {0}", _target);
                    var serializedData = JsonConvert.SerializeObject(treeData, Newtonsoft.Json.Formatting.Indented, new StringEnumConverter());
                    File.WriteAllText(_target, serializedData);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error - Writing JSON : " + ex.Message);
                }

                swApp.ExitApp();
            }
            catch (Exception yuck)
            {
                Console.WriteLine("Error - Opening Model: " + _src);
                swApp.ExitApp();
            }
            swApp.ExitApp();
        }

        /// <summary>
        /// Creates a background SolidWorks session at the version given by swv and opens the
        /// source. It writes the property table to Target and then the tree through TreeMeta. The
        /// finally disposes the application even when an exception escapes before the explicit
        /// Close calls at the end.
        /// </summary>
        private static void Run(Options options)
        {
            var app = SwApplicationFactory.Create((Xarial.XCad.SolidWorks.Enums.SwVersion_e)options.swv, Xarial.XCad.Enums.ApplicationState_e.Background);
            try
            {
                string _src = options.Source;
                string _target = options.Target;

                // open the document

                var openedDocument = (Xarial.XCad.SolidWorks.Documents.ISwDocument)app.Documents.Open(_src, (DocumentState_e)options.flags);
                var model = (ModelDoc2)openedDocument.Model;
                

                // A failed switch only logs a warning. The run continues with whichever
                // configuration was already active, and every property read below uses that one.
                if (!model.ShowConfiguration2(options.Configuration))
                {
                    Console.WriteLine("<<Warn::Failed to change configuration " + _src + " : " + options.Configuration + ">>");
                }
                else
                {
                    Console.WriteLine("<<Info::Changed Configuration: " + options.Configuration + ">>");
                }




                // Columns grow as new property names appear, with File Path always first. A row
                // finished before a column existed has no value for it, which comes out as null in
                // the JSON. For example, if the second document introduces Vendor, the first row's
                // Vendor is null.
                DataTable dt = new DataTable();
                dt.Columns.Add("File Path");

                // A part document makes this cast throw.
                var asm_ = (Xarial.XCad.Documents.IXAssembly)openedDocument;
                var _all_components = asm_.Configurations.Active.Components;
                // Collapses repeated instances to one document per file path. For example, four
                // instances of one bolt file and one plate give two groups, and the first instance
                // in each group supplies the document. A component whose path cannot be read gets
                // an empty key and is dropped. Only documents reporting IsCommitted are kept.
                List<Xarial.XCad.Documents.IXDocument3D> unique = _all_components
                    // flatten the tree of components
                    .Flatten()
                    // group by path
                    .GroupBy(x =>
                    {
                        var path = "";
                        try { path = x.Path; } catch
                        {
                            Console.WriteLine("<<Error::Cant resolve path for: " + x.Name + ">>");
                        }
                        return path;
                    })
                    .Where(x => !string.IsNullOrEmpty(x.Key))
                    // select the first component in each group
                    .Select(x => x.First().Document)
                    // take only the committed documents
                    .Where(x => x.IsCommitted)
                    .ToList();

                // The top assembly goes first, so it becomes the first row.
                unique = unique.Prepend(asm_).ToList();

                foreach (var component in unique)
                {

                    // Documents whose path contains this marker get no row.
                    if (component.Path.Contains("IC~~"))
                    {
                        continue;
                    }

                    DataRow r1 = dt.NewRow();
                    r1["File Path"] = component.Path;
                    // configuration properties

                    foreach (var prop in component.Configurations.Active.Properties)
                    {
                        // Values that are null, DBNull or empty as text are skipped, as are values
                        // whose reading throws. A skipped value leaves the cell empty, so a
                        // file-level property of the same name can still fill it.
                        try
                        {
                            if (prop.Value == null || string.IsNullOrEmpty(prop.Value.ToString()) || prop.Value == System.DBNull.Value)
                            {
                                continue;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("<<Error::Unable to retrieve property: " + prop.Name + " : " + e.Message + " >>");
                            continue;
                        }
                        DataColumn c = dt.Columns[prop.Name];
                        if (c == null) { c = dt.Columns.Add(prop.Name); }
                        r1[prop.Name] = prop.Value;
                    }

                    // general properties
                    foreach (var prop in component.Properties)
                    {
                        // The outer catch covers the column and cell writes as well, so an
                        // exception on one property does not stop the rest of the row.
                        try
                        {
                            try
                            {
                                if (prop.Value == null || string.IsNullOrEmpty(prop.Value.ToString()) || prop.Value == System.DBNull.Value)
                                {
                                    continue;
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("<<Error::Unable to retrieve property: " + prop.Name + " >>");
                                continue;
                            }
                            // A configuration property of the same name keeps its value over the
                            // file-level one.
                            DataColumn c = dt.Columns[prop.Name];
                            if (c == null) { c = dt.Columns.Add(prop.Name); }
                            if (r1.IsNull(c)) { r1[c] = prop.Value; }
                        }
                        catch
                        {
                            Console.WriteLine("<<Error::Error reading prop {0}>>", prop.Name);
                        }
                    }
                    dt.Rows.Add(r1);
                }
                try
                {
                    // The table serializes as an array of row objects keyed by column name. A
                    // failure here is logged, and the tree is still attempted.
                    var data = JsonConvert.SerializeObject(dt, Newtonsoft.Json.Formatting.Indented, new StringEnumConverter());
                    File.WriteAllText(_target, data);
                    Console.WriteLine("<<Info::Serialized to {0}>>", _target);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("<<Error::Error - Writing JSON : {0}>>", ex.Message);
                }


                // TreeMeta reads the still-open model, so it must run before the document is
                // closed.
                TreeMeta(model, options);
                openedDocument.Close();
                app.Close();

            }
            finally
            {
                app?.Dispose();
            }
        }

        /// <summary>
        /// Only a fixed message is printed here; the default parser writes its own help and error
        /// text, and the individual errors are not listed again.
        /// </summary>
        private static void HandleParseErrors(IEnumerable<Error> errors)
        {
            Console.WriteLine("<<Error::Failed to parse command-line arguments.>>");
        }

        /// <summary>
        /// Parsing fails, and Run is skipped, when source or target is missing.
        /// </summary>
        static void Main(string[] args)
        {
            Parser.Default.ParseArguments<Options>(args)
                .WithParsed(options => Run(options))
                .WithNotParsed(errors => HandleParseErrors(errors));
        }

    }

}

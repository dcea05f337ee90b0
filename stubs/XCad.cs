// Stand-in for the xCAD binding (Xarial.XCad.*), which drives a running SolidWorks. It holds only
// the members that model-reader calls and sees the documents of the SolidWorks stand-in
// (SolidWorks.cs): each ISwDocument wraps the one ModelDoc2 of its file.
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Linq;
using Xarial.XCad.Documents;
using Xarial.XCad.Documents.Enums;
using Xarial.XCad.Enums;
using Xarial.XCad.SolidWorks.Documents;
using Xarial.XCad.SolidWorks.Enums;

namespace Xarial.XCad.Enums
{
    public enum ApplicationState_e
    {
        Background = 1
    }
}

namespace Xarial.XCad.Documents.Enums
{
    [Flags]
    public enum DocumentState_e
    {
        Silent = 1,
        ReadOnly = 2
    }
}

namespace Xarial.XCad.SolidWorks.Enums
{
    public enum SwVersion_e
    {
        Sw2022 = 30,
        Sw2024 = 32
    }
}

namespace Xarial.XCad.Documents
{
    public interface IXDocument3D
    {
        string Path { get; }
        bool IsCommitted { get; }
        SwConfigurationCollection Configurations { get; }
        IEnumerable<SwProperty> Properties { get; }
    }

    public interface IXAssembly : IXDocument3D
    {
    }

    public static class ComponentExtensions
    {
        /// <summary>
        /// Each component followed by the components below it, at every level.
        /// </summary>
        public static IEnumerable<SwComponent> Flatten(this IEnumerable<SwComponent> components)
        {
            return Component2.Flatten(components.Select(c => c.Component)).Select(c => new SwComponent(c));
        }
    }
}

namespace Xarial.XCad.SolidWorks.Documents
{
    public interface ISwDocument
    {
        ModelDoc2 Model { get; }
        void Close();
    }

    public class SwDocument : ISwDocument, IXDocument3D
    {
        /// <summary>
        /// model is null for a component that is not loaded; such a document is not committed.
        /// </summary>
        internal SwDocument(ModelDoc2 model, string path)
        {
            Model = model;
            Path = path;
        }

        internal static SwDocument Of(ModelDoc2 model)
        {
            return model.XDocument ??= model is AssemblyDoc
                ? new SwAssembly(model, model.GetPathName())
                : new SwDocument(model, model.GetPathName());
        }

        public ModelDoc2 Model { get; }
        public string Path { get; }
        public bool IsCommitted => Model != null;
        public SwConfigurationCollection Configurations => new SwConfigurationCollection(Model);
        public IEnumerable<SwProperty> Properties => SwProperty.Of(Model.FileProperties);

        public void Close() { }
    }

    public class SwAssembly : SwDocument, IXAssembly
    {
        internal SwAssembly(ModelDoc2 model, string path) : base(model, path) { }
    }

    public class SwConfigurationCollection
    {
        private readonly ModelDoc2 model;

        internal SwConfigurationCollection(ModelDoc2 model)
        {
            this.model = model;
        }

        public SwConfiguration Active => new SwConfiguration(model);
    }

    public class SwConfiguration
    {
        private readonly ModelDoc2 model;

        internal SwConfiguration(ModelDoc2 model)
        {
            this.model = model;
        }

        public IEnumerable<SwProperty> Properties => SwProperty.Of(model.ConfigurationManager.ActiveConfiguration.CustomPropertyManager);

        /// <summary>
        /// The top-level components; a part has none.
        /// </summary>
        public IEnumerable<SwComponent> Components => (model as AssemblyModel)?.Components.Select(c => new SwComponent(c)) ?? new SwComponent[0];
    }

    public class SwComponent
    {
        internal readonly Component2 Component;

        internal SwComponent(Component2 component)
        {
            Component = component;
        }

        public string Name => Component.Name2;
        public string Path => Component.GetPathName();

        public IXDocument3D Document => Component.GetModelDoc2() is ModelDoc2 model
            ? SwDocument.Of(model)
            : new SwDocument(null, Path);
    }

    public class SwProperty
    {
        internal static IEnumerable<SwProperty> Of(CustomPropertyManager properties)
        {
            return properties.Names.Select(n => new SwProperty { Name = n, Value = properties.Resolve(n) });
        }

        public string Name { get; private set; }
        /// <summary>
        /// The resolved value.
        /// </summary>
        public object Value { get; private set; }
    }
}

namespace Xarial.XCad.SolidWorks
{
    public static class SwApplicationFactory
    {
        /// <summary>
        /// There is no SolidWorks to start: the version and state are not used.
        /// </summary>
        public static SwApplication Create(SwVersion_e version, ApplicationState_e state) => new SwApplication();
    }

    public class SwApplication : IDisposable
    {
        public SwDocumentCollection Documents { get; } = new SwDocumentCollection();

        public void Close() { }
        public void Dispose() { }
    }

    public class SwDocumentCollection
    {
        /// <summary>
        /// Reads the model file at path; the state is not used, as the stand-in never writes.
        /// </summary>
        public ISwDocument Open(string path, DocumentState_e state) => SwDocument.Of(ModelDoc2.Open(path));
    }
}

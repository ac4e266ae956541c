// Stand-in for the host program that loads the measurement-archive plug-ins: its archive (node
// descriptions, nodes, parameters and the persistency base), held in memory, with only what the
// plug-ins and the host's own part call. The OleDb archive database is not to be had: the
// persistency base commits the tree in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Obbera.Base;
using Obbera.Base.StructureDescription;
using Obbera.Base.StructureDescription.Enum;
using Obbera.BusinessObjects.Archive.Interfaces;
using Obbera.Framework.Archive.BL.Interfaces;
using Obbera.Framework.Archive.BL.Interfaces.Description.Parameters;
using Obbera.Framework.Archive.DA;
using Obbera.Framework.Archive.DA.Interfaces;
using Obbera.Framework.Archive.DA.Interfaces.Description;
using Obbera.Modules.Interfaces;

namespace Obbera.Framework.Archive.BL.Interfaces.Description.Parameters
{
    public interface IParameterDescription
    {
        string Key { get; }
        int GroupIndex { get; }
    }

    public interface IStringParameterDescription : IParameterDescription
    {
    }

    public interface IDateTimeParameterDescription : IParameterDescription
    {
    }

    public class ParameterDescription : IStringParameterDescription, IDateTimeParameterDescription
    {
        public string Key { get; private set; }
        public int GroupIndex { get; private set; }

        public ParameterDescription(string key, int groupIndex)
        {
            Key = key;
            GroupIndex = groupIndex;
        }
    }
}

namespace Obbera.Framework.Archive.BL.Interfaces
{
    public interface IStringParameter
    {
        string Value { get; set; }
    }

    public interface IDateTimeParameter
    {
        DateTime Value { get; set; }
    }

    public interface IParameterGroup
    {
        bool ContainsParameter(IParameterDescription description);
    }

    /// <summary>The framework's description of a kind of node, as CreateChild takes it.</summary>
    public class NodeDescription
    {
        public NodeDescriptionData Data { get; private set; }

        public NodeDescription(NodeDescriptionData data)
        {
            Data = data;
        }
    }

    public interface IArchiveNode
    {
        string Name { get; set; }
        IArchiveNode Parent { get; }
        IEnumerable<IParameterGroup> ParameterGroups { get; }
        bool ContainsParameter(IParameterDescription description);
        IStringParameter GetParameter(IStringParameterDescription description);
        IDateTimeParameter GetParameter(IDateTimeParameterDescription description);
        IArchiveNode CreateChild(NodeDescription description);
    }
}

namespace Obbera.Framework.Archive.DA.Interfaces.Description
{
    public class NodeDescriptionData
    {
        public NodeType NodeType { get; private set; }
        public int GroupCount { get; private set; }
        /// <summary>A parameter that a new node of this kind gets at once (its GUID).</summary>
        public IStringParameterDescription GuidParameter { get; set; }

        public NodeDescriptionData(NodeType nodeType, int groupCount)
        {
            NodeType = nodeType;
            GroupCount = groupCount;
        }
    }

    public interface IArchiveTreeDescriptionData
    {
        NodeDescriptionData RootNodeDescription { get; }
    }
}

namespace Obbera.Framework.Archive.DA.Interfaces
{
    public interface IArchiveNodeData
    {
        string Name { get; }
    }

    public interface IPersistencyManager
    {
        void Store();
    }

    public interface IPersistencyManagerFileBased
    {
        IObberaArchiveTreeDescription ArchiveTreeDescription { get; set; }
        string BasePath { get; set; }
        void Initialize();
        string ConnectionString { get; set; }
        IArchiveTreeDescriptionData TreeDescriptionData { get; set; }
        bool IsInitialized { get; }
    }
}

namespace Obbera.Framework.Archive.DA
{
    public enum ModificationData
    {
        None, New, Changed, Delete
    }

    /// <summary>
    /// An archive node in memory: the business-layer node and the data-access node in one. A
    /// node holds only the parameters that have been set on it.
    /// </summary>
    public class ArchiveNodeData : IArchiveNode, IArchiveNodeData
    {
        private class Parameter : IStringParameter, IDateTimeParameter
        {
            private readonly ArchiveNodeData _node;
            private object _value;

            public Parameter(ArchiveNodeData node)
            {
                _node = node;
            }

            private void Set(object value)
            {
                _value = value;
                if (_node.Modification == ModificationData.None)
                {
                    _node.Modification = ModificationData.Changed;
                }
            }

            string IStringParameter.Value
            {
                get { return (string)_value; }
                set { Set(value); }
            }

            DateTime IDateTimeParameter.Value
            {
                get { return _value == null ? default(DateTime) : (DateTime)_value; }
                set { Set(value); }
            }
        }

        private class ParameterGroup : IParameterGroup
        {
            public readonly Dictionary<IParameterDescription, Parameter> Parameters = new Dictionary<IParameterDescription, Parameter>();

            public bool ContainsParameter(IParameterDescription description)
            {
                return Parameters.ContainsKey(description);
            }
        }

        private readonly ParameterGroup[] _groups;

        public string Name { get; set; }
        public IArchiveNode Parent { get; private set; }
        public List<ArchiveNodeData> Children { get; private set; }
        public NodeDescriptionData Description { get; private set; }
        public ModificationData Modification { get; set; }

        public ArchiveNodeData(NodeDescriptionData description, ArchiveNodeData parent)
        {
            Description = description;
            Parent = parent;
            Children = new List<ArchiveNodeData>();
            Modification = ModificationData.New;
            _groups = Enumerable.Range(0, description.GroupCount).Select(i => new ParameterGroup()).ToArray();
            if (description.GuidParameter != null)
            {
                GetParameter(description.GuidParameter).Value = Guid.NewGuid().ToString();
            }
        }

        public IEnumerable<IParameterGroup> ParameterGroups
        {
            get { return _groups; }
        }

        public bool ContainsParameter(IParameterDescription description)
        {
            return _groups.Any(g => g.ContainsParameter(description));
        }

        private Parameter Get(IParameterDescription description)
        {
            if (description.GroupIndex >= _groups.Length)
            {
                throw new ArgumentException("The parameter " + description.Key + " does not belong to this node.");
            }
            var group = _groups[description.GroupIndex];
            Parameter parameter;
            if (!group.Parameters.TryGetValue(description, out parameter))
            {
                parameter = new Parameter(this);
                group.Parameters.Add(description, parameter);
            }
            return parameter;
        }

        public IStringParameter GetParameter(IStringParameterDescription description)
        {
            return Get(description);
        }

        public IDateTimeParameter GetParameter(IDateTimeParameterDescription description)
        {
            return Get(description);
        }

        public IArchiveNode CreateChild(NodeDescription description)
        {
            var child = new ArchiveNodeData(description.Data, this);
            Children.Add(child);
            return child;
        }
    }
}

namespace Obbera.Framework.Archive.DA.OleDb
{
    /// <summary>
    /// The host's persistency base. The archive database is not to be had: Store commits the tree
    /// in memory (nodes marked deleted leave it, modification marks clear).
    /// </summary>
    public class PersistencyManager
    {
        protected ArchiveNodeData m_rootNodeData;

        public string ConnectionString { get; set; }
        public IArchiveTreeDescriptionData TreeDescriptionData { get; set; }
        public bool IsInitialized { get; private set; }

        /// <summary>The archive's root node, there after Initialize.</summary>
        public ArchiveNodeData RootNodeData
        {
            get { return m_rootNodeData; }
        }

        public void Initialize()
        {
            m_rootNodeData = new ArchiveNodeData(TreeDescriptionData.RootNodeDescription, null) { Name = "Archive" };
            IsInitialized = true;
        }

        public virtual void Store()
        {
            Commit(m_rootNodeData);
        }

        private static void Commit(ArchiveNodeData node)
        {
            node.Children.RemoveAll(child => child.Modification == ModificationData.Delete);
            node.Modification = ModificationData.None;
            node.Children.ForEach(Commit);
        }
    }
}

namespace Obbera.BusinessObjects.Archive.Interfaces
{
    public class ParameterDescriptions<T>
    {
        public Dictionary<string, T> ObberaFrameworkParameters { get; private set; }

        public ParameterDescriptions()
        {
            ObberaFrameworkParameters = new Dictionary<string, T>();
        }
    }

    public interface IObberaArchiveNodeDescription
    {
        NodeType NodeType { get; }
        NodeDescription FrameworkNodeDescription { get; }
        ParameterDescriptions<IStringParameterDescription> StringParameters { get; }
        ParameterDescriptions<IDateTimeParameterDescription> DateTimeParameters { get; }
    }

    public interface IObberaArchiveTreeDescription
    {
        Dictionary<NodeType, IObberaArchiveNodeDescription> ObberaArchiveNodeDescriptions { get; }
        void SetStringValueToNode(IArchiveNode node, StringAttributeType attributeType, string value);
        string GetStringValue(ArchiveNodeData nodeData, StringAttributeType attributeType);
        void SetStringValueToNodeData(ArchiveNodeData nodeData, StringAttributeType attributeType, string value);
    }
}

namespace Obbera.BusinessObjects.Archive
{
    public class ObberaArchiveNodeDescription : IObberaArchiveNodeDescription
    {
        public NodeType NodeType { get; private set; }
        public NodeDescription FrameworkNodeDescription { get; private set; }
        public ParameterDescriptions<IStringParameterDescription> StringParameters { get; private set; }
        public ParameterDescriptions<IDateTimeParameterDescription> DateTimeParameters { get; private set; }

        public ObberaArchiveNodeDescription(Node node)
        {
            NodeType = node.NodeType;
            // The structure's groups, then the framework's own group.
            var frameworkGroup = node.ParameterGroups.Count;
            FrameworkNodeDescription = new NodeDescription(new NodeDescriptionData(node.NodeType, frameworkGroup + 1));
            StringParameters = new ParameterDescriptions<IStringParameterDescription>();
            DateTimeParameters = new ParameterDescriptions<IDateTimeParameterDescription>();
            foreach (var attribute in node.Attributes.OfType<StringAttribute>())
            {
                Add(StringParameters, (System.Enum)attribute.AttributeType, attribute.GroupIndex);
            }
            foreach (var attribute in node.Attributes.OfType<DateTimeAttribute>())
            {
                Add(DateTimeParameters, (System.Enum)attribute.AttributeType, attribute.GroupIndex);
            }
            if (node.IsArchiveNode)
            {
                Add(StringParameters, StringAttributeType.Guid, frameworkGroup);
                Add(StringParameters, StringAttributeType.Refrigerant, frameworkGroup);
                FrameworkNodeDescription.Data.GuidParameter = StringParameters.ObberaFrameworkParameters[Converter.TypeToString(StringAttributeType.Guid)];
            }
            if (node.NodeType == NodeType.Measurement)
            {
                foreach (var type in new[] { StringAttributeType.DataCount, StringAttributeType.Instrument, StringAttributeType.Duration,
                    StringAttributeType.MeasurementFile, StringAttributeType.SerialNumber, StringAttributeType.PressureMode })
                {
                    Add(StringParameters, type, frameworkGroup);
                }
                Add(DateTimeParameters, DateTimeAttributeType.StartTime, frameworkGroup);
                Add(DateTimeParameters, DateTimeAttributeType.EndTime, frameworkGroup);
            }
        }

        private static void Add<T>(ParameterDescriptions<T> descriptions, System.Enum attributeType, int groupIndex) where T : class, IParameterDescription
        {
            var key = Converter.TypeToString(attributeType);
            if (!descriptions.ObberaFrameworkParameters.ContainsKey(key))
            {
                descriptions.ObberaFrameworkParameters[key] = new ParameterDescription(key, groupIndex) as T;
            }
        }
    }

    /// <summary>
    /// The archive's description, built from a plug-in's structure description: one node
    /// description for each kind of node, with the structure's attributes and the framework's
    /// own parameters (GUID and refrigerant on every archive node; the measurement data on
    /// measurements).
    /// </summary>
    public class ObberaArchiveTreeDescription : IObberaArchiveTreeDescription, IArchiveTreeDescriptionData
    {
        public Dictionary<NodeType, IObberaArchiveNodeDescription> ObberaArchiveNodeDescriptions { get; private set; }
        public NodeDescriptionData RootNodeDescription { get; private set; }

        public ObberaArchiveTreeDescription(IStructureDescription structureDescription)
        {
            ObberaArchiveNodeDescriptions = new Dictionary<NodeType, IObberaArchiveNodeDescription>();
            foreach (var node in structureDescription.RootDescription.Nodes)
            {
                ObberaArchiveNodeDescriptions[node.NodeType] = new ObberaArchiveNodeDescription(node);
            }
            RootNodeDescription = ObberaArchiveNodeDescriptions[structureDescription.RootDescription.RootNodeType].FrameworkNodeDescription.Data;
        }

        private IStringParameterDescription Description(ArchiveNodeData node, StringAttributeType attributeType)
        {
            IStringParameterDescription description;
            ObberaArchiveNodeDescriptions[node.Description.NodeType].StringParameters.ObberaFrameworkParameters
                .TryGetValue(Converter.TypeToString(attributeType), out description);
            return description;
        }

        public void SetStringValueToNode(IArchiveNode node, StringAttributeType attributeType, string value)
        {
            SetStringValueToNodeData((ArchiveNodeData)node, attributeType, value);
        }

        public string GetStringValue(ArchiveNodeData nodeData, StringAttributeType attributeType)
        {
            var description = Description(nodeData, attributeType);
            return description != null && nodeData.ContainsParameter(description) ? nodeData.GetParameter(description).Value : null;
        }

        public void SetStringValueToNodeData(ArchiveNodeData nodeData, StringAttributeType attributeType, string value)
        {
            nodeData.GetParameter(Description(nodeData, attributeType)).Value = value;
        }
    }

    /// <summary>The host's archive explorer: the PC archive and its description.</summary>
    public class ArchiveExplorer : IArchiveExplorer, IExplorer
    {
        public IObberaArchiveTreeDescription ExplorerDescription { get; private set; }

        public ArchiveExplorer(IObberaArchiveTreeDescription explorerDescription)
        {
            ExplorerDescription = explorerDescription;
        }

        public IExplorer PcExplorer
        {
            get { return this; }
        }
    }
}

// Stand-in for the host program that loads the measurement-archive plug-ins: its structure
// description types, in memory, with only the members the plug-ins call.
using System;
using System.Collections.Generic;
using Obbera.Base.StructureDescription.Enum;

namespace Obbera.Base.StructureDescription.Enum
{
    public enum NodeType
    {
        Unknown, Compuer, Customer, MeasureSite, Installation, Component, Measurement, Instrument
    }

    public enum AttributeGroupType
    {
        Generic, General, Customer, Operator, Local, Technique, MeasureValue, Framework
    }

    public enum StringAttributeType
    {
        Attribute1, Attribute2, MeasureBy, MeasurePlace, MeasureSoftware, MeasureGeneral, MeasureComment,
        NodeTypePath, UserSettings, Protocol, UserDefined1, InstallationTypeKey,
        MeasureLocationStreet, MeasureLocationTown, LocationData, LocationRegion,
        AdditionalString50, AdditionalString60, AdditionalString70, AdditionalString80,
        OperatorFirstName, OperatorName, OperatorPhone, OperatorPhone2, OperatorFax, OperatorEmail,
        OperatorStreet, OperatorLocation, OperatorVATNumber, OperatorCustomerNumber, OperatorContract,
        CustomerName1, CustomerName2, CustomerStreet, CustomerCity, CustomerUserDefined1,
        ContactFirstName, ContactName, ContactPhone, ContactPhone2, ContactFax, ContactEmail,
        ContactStreet, ContactLocation,
        Guid, Refrigerant, DataCount, Instrument, Duration, MeasurementFile, SerialNumber, PressureMode
    }

    public enum DateTimeAttributeType
    {
        MeasureStart, MeasureEnd, StartTime, EndTime
    }

    public enum FloatAttributeType
    {
        ProbeOffset, Altitude
    }

    public enum BoolAttributeType
    {
        OperatorMember
    }

    public enum IntegerAttributeType
    {
        ConstructionYear
    }
}

namespace Obbera.Base.StructureDescription
{
    public interface IStructureDescription
    {
        bool AutomaticSave { get; }
        bool AllowsToCopyProtocolsToDevice { get; }
        StructureRoot RootDescription { get; set; }
        Node RootNodeDescription { get; set; }
        StructureRoot CreateTreeDescription();
    }

    public interface IDescriptionConverter
    {
        string TypeToNewNodeImage(NodeType typeValue);
        string TypeToChangedNodeImage(NodeType typeValue);
        string TypeToUnchangedNodeImage(NodeType typeValue);
        string TypeToAddNodeImage(NodeType typeValue);
        string TypeToString(NodeType typeValue);
        string StringPrefix { get; }
        NodeType StringToNodeType(string strValue);
        string TypeToDefaultName(NodeType typeValue);
    }

    public class StructureRoot
    {
        public int Id { get; private set; }
        public NodeType RootNodeType { get; private set; }
        public List<Node> Nodes { get; private set; }

        public StructureRoot(int id, NodeType rootNodeType)
        {
            Id = id;
            RootNodeType = rootNodeType;
            Nodes = new List<Node>();
        }
    }

    /// <summary>An attribute of a node description, in one of its parameter groups.</summary>
    public class Attribute
    {
        public int GroupIndex { get; internal set; }
        public int KeyCode { get; internal set; }
        public object AttributeType { get; internal set; }
        public object DefaultValue { get; internal set; }
        public bool IsVisible { get; set; }
        public bool IsReadOnly { get; set; }
    }

    public class StringAttribute : Attribute
    {
        public int MaxLength { get; internal set; }
    }

    public class DateTimeAttribute : Attribute
    {
    }

    public class FloatAttribute : Attribute
    {
        public double MinValue { get; internal set; }
        public double MaxValue { get; internal set; }
        public int Digits { get; internal set; }
    }

    public class BoolAttribute : Attribute
    {
    }

    public class IntegerAttribute : Attribute
    {
        public int MinValue { get; internal set; }
        public int MaxValue { get; internal set; }
    }

    /// <summary>
    /// Describes one kind of archive node; it registers itself in its root's Nodes.
    /// </summary>
    public class Node
    {
        public NodeType NodeType { get; private set; }
        public bool IsArchiveNode { get; private set; }
        public bool IsRenameAllowed { get; set; }
        public bool IsCutAllowed { get; set; }
        public bool IsCopyAllowed { get; set; }
        public bool IsPasteAllowed { get; set; }
        public bool IsSingleNodeRemoveAllowed { get; set; }
        public List<Node> AllowedChildren { get; private set; }
        public List<AttributeGroupType> ParameterGroups { get; private set; }
        public List<Attribute> Attributes { get; private set; }

        public Node(StructureRoot root, NodeType nodeType)
            : this(root, nodeType, true)
        {
        }

        public Node(StructureRoot root, NodeType nodeType, bool isArchiveNode)
        {
            NodeType = nodeType;
            IsArchiveNode = isArchiveNode;
            IsRenameAllowed = IsCutAllowed = IsCopyAllowed = IsPasteAllowed = IsSingleNodeRemoveAllowed = true;
            AllowedChildren = new List<Node>();
            ParameterGroups = new List<AttributeGroupType>();
            Attributes = new List<Attribute>();
            root.Nodes.Add(this);
        }

        public void AddAllowedChild(Node child)
        {
            AllowedChildren.Add(child);
        }

        public int CreateParameterGroupDescription(AttributeGroupType groupType)
        {
            ParameterGroups.Add(groupType);
            return ParameterGroups.Count - 1;
        }

        private T Add<T>(T attribute, int index, int keyCode, object attributeType, object defaultValue) where T : Attribute
        {
            if (index < 0 || index >= ParameterGroups.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            attribute.GroupIndex = index;
            attribute.KeyCode = keyCode;
            attribute.AttributeType = attributeType;
            attribute.DefaultValue = defaultValue;
            attribute.IsVisible = true;
            Attributes.Add(attribute);
            return attribute;
        }

        public StringAttribute AddStringAttribute(int index, int keyCode, StringAttributeType type, int maxLength, string defaultValue, bool isReadOnly)
        {
            var attribute = Add(new StringAttribute { MaxLength = maxLength }, index, keyCode, type, defaultValue);
            attribute.IsReadOnly = isReadOnly;
            return attribute;
        }

        public DateTimeAttribute AddDateTimeAttribute(int index, int keyCode, DateTimeAttributeType type, DateTime defaultValue)
        {
            return Add(new DateTimeAttribute(), index, keyCode, type, defaultValue);
        }

        public FloatAttribute AddFloatAttribute(int index, int keyCode, FloatAttributeType type, double defaultValue, double minValue, double maxValue, int digits)
        {
            return Add(new FloatAttribute { MinValue = minValue, MaxValue = maxValue, Digits = digits }, index, keyCode, type, defaultValue);
        }

        public BoolAttribute AddBoolAttribute(int index, int keyCode, BoolAttributeType type, bool defaultValue)
        {
            return Add(new BoolAttribute(), index, keyCode, type, defaultValue);
        }

        public IntegerAttribute AddIntegerAttribute(int index, int keyCode, IntegerAttributeType type, int defaultValue, int minValue, int maxValue)
        {
            return Add(new IntegerAttribute { MinValue = minValue, MaxValue = maxValue }, index, keyCode, type, defaultValue);
        }
    }
}

/*
 * Builds a fixed description of the tree once per instance: a root of type Compuer, node
 * descriptions for customers, measure sites, installations, components and measurements, the
 * parent-child rules between them, and the parameter groups and attributes each node carries. The
 * constructor runs CreateTreeDescription. That method first creates every node and stores it in a
 * field, then switches off cut, copy, paste and single removal for the nodes held by the root,
 * then links allowed children, and finally calls one parameter method per node. The parameter
 * methods read those fields, so they only work after the nodes exist. Calling
 * CreateTreeDescription again replaces every field with new objects.
 */
using System;
using Obbera.Base.StructureDescription.Enum;

namespace Obbera.Base.StructureDescription.EasyKool
{
    /// <summary>
    /// Beschreibt die EasyKool-Struktur
    /// </summary>
    public class StructureDescriptionEasyKool : IStructureDescription
    {
        /// <summary>
        /// Top object returned by CreateTreeDescription; every node description below is created
        /// against it.
        /// </summary>
        StructureRoot _root;
        Node _rootNodeDescription;

        /// <summary>
        /// One description per node type, filled by CreateTreeDescription and then read by the
        /// parameter methods, which add groups and attributes to them.
        /// </summary>
        Node _customerNodeDescription;
        Node _measureSiteNodeDescription;
        Node _measurementNodeDescription;
        Node _installationNodeDescription;
        Node _componentNodeDescription;

        #region Erzeugung der Strukturbeschreibung

        /// <summary>
        /// Erzeugt ein neues Structure-Objekt samt Strukturbeschreibung.
        /// </summary>
        public StructureDescriptionEasyKool()
        {
            // Building here means every description property is set as soon as the object exists.
            CreateTreeDescription();
        }

        public bool AutomaticSave
        {
            // Constant for this structure, not derived from any state of the description.
            get { return false; }
        }

        public bool AllowsToCopyProtocolsToDevice
        {
            get { return false; }
        }

        /// <summary>
        /// Oberstes Objekt der Strukturbeschreibung
        /// </summary>
        public StructureRoot RootDescription
        {
            get { return _root; }
            // Replacing the root here does not rebuild the node description fields, which still
            // refer to nodes created against the earlier root.
            set { _root = value; }
        }

        /// <summary>
        /// Die eigene Knotenbeschreibung für den Wurzeleintrag.
        /// </summary>
        public Node RootNodeDescription
        {
            get { return _rootNodeDescription; }
            set { _rootNodeDescription = value; }
        }

        /// <summary>
        /// Private accessors over the node fields; of the node descriptions, only
        /// RootNodeDescription and MeasurementNodeDescription are public.
        /// </summary>
        private Node CustomerNodeDescription
        {
            get { return _customerNodeDescription; }
            set { _customerNodeDescription = value; }
        }

        private Node MeasureSiteNodeDescription
        {
            get { return _measureSiteNodeDescription; }
            set { _measureSiteNodeDescription = value; }
        }

        public Node MeasurementNodeDescription
        {
            get { return _measurementNodeDescription; }
            set { _measurementNodeDescription = value; }
        }

        private Node InstallationNodeDescription
        {
            get { return _installationNodeDescription; }
            set { _installationNodeDescription = value; }
        }

        private Node ComponentNodeDescription
        {
            get { return _componentNodeDescription; }
            set { _componentNodeDescription = value; }
        }

        /// <summary>
        /// Erzeugt ein Structure-Objekt und alle Nodes mit Parameter-Groups und Parameter-Objekten.
        /// </summary>
        public StructureRoot CreateTreeDescription()
        {
            // The root gets the integer value of NodeType.Compuer together with the type itself,
            // and RootNodeDescription below is created from this RootNodeType.
            RootDescription = new StructureRoot((int)NodeType.Compuer, NodeType.Compuer);

            // All five nodes are created before the loop that reads RootDescription.Nodes and
            // before any AddAllowedChild call, which takes these fields as arguments.
            MeasureSiteNodeDescription = new Node(RootDescription, NodeType.MeasureSite);
            MeasurementNodeDescription = new Node(RootDescription, NodeType.Measurement);
            ComponentNodeDescription = new Node(RootDescription, NodeType.Component);
            InstallationNodeDescription = new Node(RootDescription, NodeType.Installation);
            CustomerNodeDescription = new Node(RootDescription, NodeType.Customer);

            // Sonderbehandlung
            RootNodeDescription = new Node(RootDescription, RootDescription.RootNodeType, false);
            // Of all node descriptions, renaming is switched off only for the root node
            // description.
            RootNodeDescription.IsRenameAllowed = false;

            // Clearing these flags after all six nodes are created covers every node in
            // RootDescription.Nodes at this point. A node created after this loop is not touched
            // by it.
            foreach (Node node in RootDescription.Nodes)
            {
              node.IsCutAllowed = false;
              node.IsCopyAllowed = false;
              node.IsPasteAllowed = false;
              node.IsSingleNodeRemoveAllowed = false;
            }

            //Abhängigkeiten erzeugen
            ComponentNodeDescription.AddAllowedChild(MeasurementNodeDescription);
            // Together with the line above, the allowed hierarchy is root, Customer, MeasureSite,
            // Installation, Component. Measurement may sit under Customer, MeasureSite,
            // Installation or Component, and it gets no allowed children here.
            InstallationNodeDescription.AddAllowedChild(ComponentNodeDescription);
            InstallationNodeDescription.AddAllowedChild(MeasurementNodeDescription);

            MeasureSiteNodeDescription.AddAllowedChild(InstallationNodeDescription);
            MeasureSiteNodeDescription.AddAllowedChild(MeasurementNodeDescription);

            CustomerNodeDescription.AddAllowedChild(MeasureSiteNodeDescription);
            CustomerNodeDescription.AddAllowedChild(MeasurementNodeDescription);

            RootNodeDescription.AddAllowedChild(CustomerNodeDescription);

            // These calls run after the nodes and their links exist because each method adds
            // groups to the node held in its field. Each one touches a different node.
            CustomerParameterDescription();
            MeasureSiteParameterDescription();
            InstallationParameterDescription();
            ComponentParameterDescription();
            MeasurementParameterDescription();

            // Returns the same object that is stored in RootDescription.
            return RootDescription;
        }

        /// <summary>
        /// Erzeugt die Parameter für den Messung.
        /// </summary>
        private void MeasurementParameterDescription()
        {
            // All attributes of a measurement go into this single MeasureValue group, addressed by
            // the returned index. Key codes run from 10 to 130 in steps of 10, and none repeats.
            int index = MeasurementNodeDescription.CreateParameterGroupDescription(AttributeGroupType.MeasureValue);

            StringAttribute AttributeMeasure1 = MeasurementNodeDescription.AddStringAttribute(index, 10 /*keyCode*/, StringAttributeType.Attribute1, 40, "", false);
            StringAttribute AttributeMeasure2 = MeasurementNodeDescription.AddStringAttribute(index, 20 /*keyCode*/, StringAttributeType.Attribute2, 40, "", false);
            // DateTime.Now is read while the description is built, in two separate calls. Both
            // default timestamps are therefore the construction time, not the time a measurement
            // is made.
            DateTimeAttribute AttributeMeasureStart = MeasurementNodeDescription.AddDateTimeAttribute(index, 30 /*keyCode*/, DateTimeAttributeType.MeasureStart, DateTime.Now);
            DateTimeAttribute AttributeMeasureEnd = MeasurementNodeDescription.AddDateTimeAttribute(index, 40 /*keyCode*/, DateTimeAttributeType.MeasureEnd, DateTime.Now);
            StringAttribute AttributeMeasureBy = MeasurementNodeDescription.AddStringAttribute(index, 50 /*keyCode*/, StringAttributeType.MeasureBy, 40, "", false);
            StringAttribute AttributeMeasurePlace = MeasurementNodeDescription.AddStringAttribute(index, 60 /*keyCode*/, StringAttributeType.MeasurePlace, 40, "", false);
            StringAttribute AttributeMeasureSoftware = MeasurementNodeDescription.AddStringAttribute(index, 70 /*keyCode*/, StringAttributeType.MeasureSoftware, 40, "", false);
            StringAttribute AttributeMeasureGeneral = MeasurementNodeDescription.AddStringAttribute(index, 80 /*keyCode*/, StringAttributeType.MeasureGeneral, 40, "", false);
            // The comment field allows 255 characters, where the other measurement text fields
            // allow 40.
            StringAttribute AttributeMeasureComment = MeasurementNodeDescription.AddStringAttribute(index, 90 /*keyCode*/, StringAttributeType.MeasureComment, 255, "", false);
            // The NodeTypePath attribute of every node type uses the same length, default "00000"
            // and true flag, and is hidden afterwards.
            StringAttribute AttributeNodeTypePath = MeasurementNodeDescription.AddStringAttribute(index, 100 /*keyCode*/, StringAttributeType.NodeTypePath, 40, "00000", true);
            // UserSettings takes the next free key code, so that it is not stored under NodeTypePath's.
            StringAttribute AttributeUserSettings = MeasurementNodeDescription.AddStringAttribute(index, 130 /*keyCode*/, StringAttributeType.UserSettings, 500, "", false);
            // Default 0 within -10000 to 10000 with 2 digits. It is hidden and made read-only
            // below, so users neither see nor edit it.
            FloatAttribute AttributeProbeOffset = MeasurementNodeDescription.AddFloatAttribute(index, 110 /*keyCode*/, FloatAttributeType.ProbeOffset,
               0 /*defaultValue*/, -10000 /*minValue*/, 10000 /*maxValue*/, 2 /*digits*/);
            StringAttribute AttributeProtocol = MeasurementNodeDescription.AddStringAttribute(index, 120 /*keyCode*/, StringAttributeType.Protocol, 40, string.Empty, false);
            // Comment, NodeTypePath, UserSettings and ProbeOffset are hidden; of these, only
            // ProbeOffset is also read-only.
            AttributeMeasureComment.IsVisible = false;
            AttributeNodeTypePath.IsVisible = false;
            AttributeUserSettings.IsVisible = false;
            AttributeProbeOffset.IsVisible = false;
            AttributeProbeOffset.IsReadOnly = true;

            // Protocol is the only read-only attribute here that is set visible explicitly.
            AttributeProtocol.IsReadOnly = true;
            AttributeProtocol.IsVisible = true;

            //Sonderbehandlung: Attribute sollen im Nachhinein nicht mehr editiert werden können:
            AttributeMeasure1.IsReadOnly = true;
            AttributeMeasure2.IsReadOnly = true;
            AttributeMeasureStart.IsReadOnly = true;
            AttributeMeasureEnd.IsReadOnly = true;
            AttributeMeasureBy.IsReadOnly = true;
            AttributeMeasurePlace.IsReadOnly = true;
            AttributeMeasureSoftware.IsReadOnly = true;
            AttributeMeasureGeneral.IsReadOnly = true;
        }

        /// <summary>
        /// Erzeugt die Parameter einer Installation
        /// </summary>
        private void InstallationParameterDescription()
        {
            // Installation attributes share one Generic group. UserDefined1 is added before
            // InstallationTypeKey although its key code is higher, so insertion order and key
            // order differ.
            int index = InstallationNodeDescription.CreateParameterGroupDescription(Enum.AttributeGroupType.Generic);

            InstallationNodeDescription.AddStringAttribute(index, 20 /*keyCode*/, Enum.StringAttributeType.UserDefined1, 255, "", false);
            // The type key here is limited to 10 characters, while the measure site's
            // InstallationTypeKey allows 40.
            InstallationNodeDescription.AddStringAttribute(index, 10 /*keyCode*/, Enum.StringAttributeType.InstallationTypeKey, 10, "", false);
            StringAttribute AttributeNodeTypePath = InstallationNodeDescription.AddStringAttribute(index, 30 /*keyCode*/, Enum.StringAttributeType.NodeTypePath, 40, "00000", true);
            // Hidden like the NodeTypePath attributes of the other node types.
            AttributeNodeTypePath.IsVisible = false;
        }

        /// <summary>
        /// Erzeugt die Parameter einer Komponente
        /// </summary>
        private void ComponentParameterDescription()
        {
            // Components carry only a free text field and the hidden NodeTypePath, in a Technique
            // group.
            int index = ComponentNodeDescription.CreateParameterGroupDescription(Enum.AttributeGroupType.Technique);

            ComponentNodeDescription.AddStringAttribute(index, 10 /*keyCode*/, Enum.StringAttributeType.UserDefined1, 255, "", false);
            StringAttribute AttributeNodeTypePath = ComponentNodeDescription.AddStringAttribute(index, 20 /*keyCode*/, Enum.StringAttributeType.NodeTypePath, 40, "00000", true);
            AttributeNodeTypePath.IsVisible = false;
        }

        /// <summary>
        /// Erzeugt die Parameter für den Messort
        /// </summary>
        private void MeasureSiteParameterDescription()
        {
            //Beschreibung für allgemeine Parameter-Group einer Messort anlegen
            int indexGeneral = MeasureSiteNodeDescription.CreateParameterGroupDescription(AttributeGroupType.General);

            //Objekt für den Attribut 1 erstellen, dieser ist vom Typ String und kann maximal 40 Zeichen lang sein
            MeasureSiteNodeDescription.AddStringAttribute(indexGeneral, 10 /*keyCode*/, StringAttributeType.MeasureLocationStreet, 40, "", false);

            //Objekt für den Attribut 2 erstellen, dieser ist vom Typ String und kann maximal 40 Zeichen lang sein
            MeasureSiteNodeDescription.AddStringAttribute(indexGeneral, 20 /*keyCode*/, StringAttributeType.MeasureLocationTown, 40, "", false);

            //Parameter-Group für die Kommunikationsdaten erstellen
            int indexOperator = MeasureSiteNodeDescription.CreateParameterGroupDescription(AttributeGroupType.Operator);

            //Objekt für den Attribut 10 erstellen, dieser ist vom Typ Bool
            MeasureSiteNodeDescription.AddBoolAttribute(indexOperator, 10, BoolAttributeType.OperatorMember, true);

            //Objekt für den Attribut 20 erstellen, dieser ist vom Typ String und kann maximal 40 Zeichen lang sein
            MeasureSiteNodeDescription.AddStringAttribute(indexOperator, 20 /*keyCode*/, StringAttributeType.OperatorFirstName, 40, "", false);
            // Operator group key codes run from 10, the bool flag defaulting to true, up to 90.
            // The same codes also appear in the General and Local groups, so they are distinct
            // only within a group.
            MeasureSiteNodeDescription.AddStringAttribute(indexOperator, 30, StringAttributeType.OperatorName, 40, "", false);
            MeasureSiteNodeDescription.AddStringAttribute(indexOperator, 40, StringAttributeType.OperatorPhone, 40, "", false);
            MeasureSiteNodeDescription.AddStringAttribute(indexOperator, 50, StringAttributeType.OperatorPhone2, 40, "", false);
            MeasureSiteNodeDescription.AddStringAttribute(indexOperator, 60, StringAttributeType.OperatorFax, 40, "", false);
            MeasureSiteNodeDescription.AddStringAttribute(indexOperator, 70, StringAttributeType.OperatorEmail, 40, "", false);
            MeasureSiteNodeDescription.AddStringAttribute(indexOperator, 80, StringAttributeType.OperatorStreet, 40, "", false);
            MeasureSiteNodeDescription.AddStringAttribute(indexOperator, 90, StringAttributeType.OperatorLocation, 40, "", false);

            // UserDefined1 and NodeTypePath go into the General group created first, after the
            // Operator group was filled. Their codes 30 and 40 continue the General sequence 10,
            // 20.
            MeasureSiteNodeDescription.AddStringAttribute(indexGeneral, 30 /*keyCode*/, Enum.StringAttributeType.UserDefined1, 255, "", false);

            StringAttribute AttributeNodeTypePath = MeasureSiteNodeDescription.AddStringAttribute(indexGeneral, 40, Enum.StringAttributeType.NodeTypePath, 40, "00000", true);
            AttributeNodeTypePath.IsVisible = false;

            // Third group of the measure site, for local data, with codes 10 to 90.
            int indexSite = MeasureSiteNodeDescription.CreateParameterGroupDescription(AttributeGroupType.Local);

            MeasureSiteNodeDescription.AddStringAttribute(indexSite, 10 /*keyCode*/, StringAttributeType.LocationData, 40, "", false);
            MeasureSiteNodeDescription.AddStringAttribute(indexSite, 20 /*keyCode*/, StringAttributeType.LocationRegion, 40, "", false);
            // The year is read once while the description is built. If the clock shows year Y,
            // ConstructionYear defaults to Y and accepts 1900 to Y, and that upper bound stays
            // fixed for this instance.
            int year = DateTime.Now.Year;
            MeasureSiteNodeDescription.AddIntegerAttribute(indexSite, 30, IntegerAttributeType.ConstructionYear, year, 1900, year);
            MeasureSiteNodeDescription.AddStringAttribute(indexSite, 40 /*keyCode*/, StringAttributeType.InstallationTypeKey, 40, "", false);
            MeasureSiteNodeDescription.AddStringAttribute(indexSite, 50 /*keyCode*/, Enum.StringAttributeType.AdditionalString50, 40, "", false);
            MeasureSiteNodeDescription.AddStringAttribute(indexSite, 60 /*keyCode*/, Enum.StringAttributeType.AdditionalString60, 40, "", false);
            MeasureSiteNodeDescription.AddStringAttribute(indexSite, 70 /*keyCode*/, Enum.StringAttributeType.AdditionalString70, 40, "", false);
            MeasureSiteNodeDescription.AddStringAttribute(indexSite, 80 /*keyCode*/, Enum.StringAttributeType.AdditionalString80, 40, "", false);
            // Altitude defaults to 0 within -500 to 5000 with 0 digits.
            MeasureSiteNodeDescription.AddFloatAttribute(indexSite, 90, FloatAttributeType.Altitude, 0, -500, 5000, 0);
        }

        /// <summary>
        /// Erzeuge die Parameter für den Kunden
        /// </summary>
        private void CustomerParameterDescription()
        {
            //Beschreibung für allgemeine Parameter-Group einer Kunde anlegen
            int indexGeneral = CustomerNodeDescription.CreateParameterGroupDescription(AttributeGroupType.Customer);

            //Parameter-Group für die Kommunikationsdaten erstellen
            int indexPhone = CustomerNodeDescription.CreateParameterGroupDescription(AttributeGroupType.Operator);

            // Parameterobjekte für General-Gruppe
            CustomerNodeDescription.AddStringAttribute(indexGeneral, 10, StringAttributeType.CustomerName1, 40, "", false);
            // Customer group codes run 10 to 40 here and continue with 50 and 60 below.
            CustomerNodeDescription.AddStringAttribute(indexGeneral, 20 /*keyCode*/, StringAttributeType.CustomerName2, 40, "", false);
            CustomerNodeDescription.AddStringAttribute(indexGeneral, 30 /*keyCode*/, StringAttributeType.CustomerStreet, 40, "", false);
            CustomerNodeDescription.AddStringAttribute(indexGeneral, 40, StringAttributeType.CustomerCity, 40, "", false);

            //Parameterobjekte für Email-Gruppe
            CustomerNodeDescription.AddStringAttribute(indexPhone, 10, StringAttributeType.ContactFirstName, 40, "", false);
            // Contact and operator data share the Operator group, held in indexPhone, with codes
            // 10 to 110.
            CustomerNodeDescription.AddStringAttribute(indexPhone, 20 /*keyCode*/, StringAttributeType.ContactName, 40, "", false);
            CustomerNodeDescription.AddStringAttribute(indexPhone, 30 /*keyCode*/, StringAttributeType.ContactPhone, 40, "", false);
            CustomerNodeDescription.AddStringAttribute(indexPhone, 40, StringAttributeType.ContactPhone2, 40, "", false);
            CustomerNodeDescription.AddStringAttribute(indexPhone, 50 /*keyCode*/, StringAttributeType.ContactFax, 40, "", false);
            CustomerNodeDescription.AddStringAttribute(indexPhone, 60, StringAttributeType.ContactEmail, 40, "", false);
            CustomerNodeDescription.AddStringAttribute(indexPhone, 70, StringAttributeType.ContactStreet, 40, "", false);
            CustomerNodeDescription.AddStringAttribute(indexPhone, 80, StringAttributeType.ContactLocation, 40, "", false);
            CustomerNodeDescription.AddStringAttribute(indexPhone, 90, StringAttributeType.OperatorVATNumber, 40, "", false);
            CustomerNodeDescription.AddStringAttribute(indexPhone, 100, StringAttributeType.OperatorCustomerNumber, 40, "", false);
            CustomerNodeDescription.AddStringAttribute(indexPhone, 110, StringAttributeType.OperatorContract, 40, "", false);

            // Added to the Customer group after the Operator group is filled; code 50 follows
            // CustomerCity's 40.
            CustomerNodeDescription.AddStringAttribute(indexGeneral, 50, Enum.StringAttributeType.CustomerUserDefined1, 255, "", false);

            StringAttribute AttributeNodeTypePath = CustomerNodeDescription.AddStringAttribute(indexGeneral, 60, StringAttributeType.NodeTypePath, 40, "00000", true);
            // Hidden like every NodeTypePath attribute in this structure.
            AttributeNodeTypePath.IsVisible = false;
        }
        #endregion
    }
}

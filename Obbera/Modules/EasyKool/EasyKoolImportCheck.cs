using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using System.Resources;
using Obbera.Base.StructureDescription;
using Obbera.Base.StructureDescription.Enum;
using Obbera.Framework.Archive.BL.Interfaces;
using Obbera.Framework.Archive.BL.Interfaces.Description.Parameters;
using Obbera.BusinessObjects.Measurement.Interfaces;
using Obbera.BusinessObjects.Instrument.Interfaces;
using Obbera.Base;
using Obbera.Modules.Interfaces;
using Obbera.Modules.EasyKool;
using Obbera.BusinessObjects.Measurement;
using Obbera.BusinessObjects.Archive.Interfaces;
using Obbera.BusinessObjects.Archive;





namespace Obbera.Modules.EasyKool
{
    /// <summary>
    /// Checks a measurement's refrigerant against the nearest refrigerant set on an ancestor node
    /// and, with the user's consent, writes the new value onto that ancestor.
    /// </summary>
    public class EasyKoolImportCheck
    {
        private ResourceManager _rm;
        private IArchiveExplorer _explorer;
        private ILog _log;

        public EasyKoolImportCheck(ResourceManager rm, IArchiveExplorer explorer)
        {
            _rm = rm;
            _explorer = explorer;
            _log = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Get parameter for node
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nodeEnum"></param>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        private string GetFrameworkStringParameter(IArchiveNode node, NodeType nodeEnum,
            StringAttributeType attributeType)
        {
            string parameterValue = null;

            // Looks the node type up with the indexer, so a type missing from the explorer
            // description fails here instead of returning null.
            IObberaArchiveNodeDescription nodeDescription =
                _explorer.PcExplorer.ExplorerDescription.ObberaArchiveNodeDescriptions[nodeEnum];
            string attributeString = Converter.TypeToString(attributeType);
            IStringParameterDescription parameterDefinition =
                nodeDescription.StringParameters.ObberaFrameworkParameters[attributeString];

            // Every group is visited and the value is read from the node itself, so the result is
            // null when no group holds the parameter.
            foreach (var group in node.ParameterGroups)
            {
                if (group.ContainsParameter(parameterDefinition))
                {
                    parameterValue = node.GetParameter(parameterDefinition).Value;
                }
            }
            return parameterValue;
        }




        /// <summary>
        /// search in XmlTreeDescription for IStringParameterDescription with specific type (a descriptionList: a List of IStringParameterDescriptions)
        /// </summary>
        /// <param name="strType">Type</param>
        /// <param name="currentExplorer"></param>
        /// <returns>a descriptionList: a List of IStringParameterDescriptions</returns>
        public static List<IStringParameterDescription> GetRefrigerantNodeDescriptionsList(string strType, IExplorer currentExplorer)
        {
            List<IStringParameterDescription> descriptionList = new List<IStringParameterDescription>();

            // Each node type may define its own refrigerant parameter, so all types are collected
            // and a node matches if it carries any of them.
            foreach (NodeType nodeType in Enum.GetValues(typeof(NodeType)))
            {
                IStringParameterDescription oneParamDescription = GetOneParamDescription(strType, currentExplorer, nodeType);
                if (oneParamDescription != null)
                {
                    descriptionList.Add(oneParamDescription);
                }
            }

            return descriptionList;
        }

        private static IStringParameterDescription GetOneParamDescription(string strType, IExplorer currentExplorer, NodeType nodeType)
        {
            IStringParameterDescription oneParamDescription = null;
            // Not every node type has a description, and not every description has the requested
            // parameter, so both are checked before indexing.
            if (currentExplorer.ExplorerDescription.ObberaArchiveNodeDescriptions.ContainsKey(nodeType))
            {
                IObberaArchiveNodeDescription description = currentExplorer.ExplorerDescription.ObberaArchiveNodeDescriptions[nodeType];
                //schlägt teilweise fehl, da nicht alle Descriptions alle IDs haben
                if (description != null && description.StringParameters.ObberaFrameworkParameters.ContainsKey(strType))
                {
                    //Parameter vorhanden
                    oneParamDescription = description.StringParameters.ObberaFrameworkParameters[strType];
                }
            }
            return oneParamDescription;
        }


        /// <summary>
        /// Searches for a parameter on the node and then on each of its parents in turn.
        /// </summary>
        /// <param name="selectedNode">Where to start searching</param>
        /// <returns>Found parameter, or null once no parent is left</returns>
        private IStringParameter GetNextRefrigerant(ref IArchiveNode selectedNode)
        {
            IStringParameter foundParameter = null;

            string strType = Converter.TypeToString(StringAttributeType.Refrigerant);
            List<IStringParameterDescription> descriptionList = GetRefrigerantNodeDescriptionsList(strType, _explorer.PcExplorer);

            bool found = false;

            // The loop stops before the root, because a node without a parent is never searched,
            // so a refrigerant set only on the root is not found.
            while (!found && selectedNode != null && selectedNode.Parent != null)
            {
                foreach (var stringParameterDescription in descriptionList)
                {
                    if (selectedNode.ContainsParameter(stringParameterDescription))
                    {
                        foundParameter = selectedNode.GetParameter(stringParameterDescription);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    selectedNode = selectedNode.Parent;
                }
            }

            return foundParameter;
        }

        private WPFMessageBoxResult ShowRefrigerantMessage()
        {
            String message = Localize.GetText(_rm, "Archive.SameRefrigerant.Question");
            // The title and the message use the same resource key.
            String title = Localize.GetText(_rm, "Archive.SameRefrigerant.Question");

            return WPFMessageBox.Show(title, message,
                                              WPFMessageBoxButtons.YesNo,
                                              WPFMessageBoxImage.Question);
        }

        /// <summary>
        /// Handle same refrigerant; If refrigerant is different, ask the user whether or not he wants to change it.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="newRefrigerant"></param>
        /// <returns></returns>
        public bool IsSameRefrigerant(IArchiveNode node, string newRefrigerant)
        {
            bool result = true;

            // Null is treated as an empty string, so it falls through to the parent lookup below,
            // where a null refrigerant skips the comparison.
            switch ((newRefrigerant ?? string.Empty).ToUpperInvariant())
            {
                case "H2O":  // vapour saturation lines are invalid for one or more of the channels
                case "CO2":  // refrigerants that do not have default shutdown rules (refrigerant not supported )
                case "R717":
                case "R718":
                case "R744":
                    // These refrigerants return true right away, so they never prompt and never
                    // change the tree.
                    return true;
                default:
                    break;
            }


            // find next Refrigerant in parent structure
            IStringParameter parent = GetNextRefrigerant(ref node);
            // check result
            if (     node != null
                && parent != null
                && newRefrigerant != null
                && parent.Value != newRefrigerant)
            {
                // refrigerants do not match
                if (ShowRefrigerantMessage() == WPFMessageBoxResult.Yes)
                {
                    _log.Info(
                        m => m("Measure Site '"
                               + node.Name
                               + "' Refrigerant from '"
                               + parent.Value
                               + "' to '"
                               + newRefrigerant
                               + "'"));
                    // Only runs when the user answers Yes; answering No leaves the tree unchanged.
                    // The method returns true either way.
                    _explorer.PcExplorer.ExplorerDescription.SetStringValueToNode(node, StringAttributeType.Refrigerant, newRefrigerant);
                }
            }
            return result;
        }
    }
}

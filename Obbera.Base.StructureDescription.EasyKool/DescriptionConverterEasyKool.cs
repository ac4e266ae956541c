/*
 * Maps node types of the tree to image names for unchanged, changed, new and add actions, and
 * converts between node types and their dotted resource-style strings. Change and new images share
 * one mapping, which falls back to the unchanged mapping for types without a changed variant; that
 * mapping in turn falls back to a folder image. StringToNodeType reverses TypeToString by parsing
 * the text after the last dot.
 */
using System;
using Obbera.Base.StructureDescription;
using Obbera.Base.StructureDescription.Enum;

namespace Obbera.Base.StructureDescription.EasyKool
{
    /// <summary>
    /// Converter um Typwerte in Strings und Imagenamen umzuwandeln.
    /// In einer eigenen Datei, da abhängig von den Knotentypen die im StructureDescription-File sind.
    /// </summary>
    public class DescriptionConverterEasyKool : IDescriptionConverter
    {
        public string TypeToNewNodeImage(NodeType typeValue)
        {
            // New nodes get the same images as changed nodes, so any edit to
            // TypeToChangedNodeImage also changes this result.
            return TypeToChangedNodeImage(typeValue);
        }

        public string TypeToChangedNodeImage(NodeType typeValue)
        {
          string imageName = "ExplorerTreeViewOrdner";
          // Only four types have a changed variant. Every other type goes through the default
          // branch to TypeToUnchangedNodeImage, e.g. Measurement yields "ExplorerTreeViewMessung"
          // and Unknown yields the folder image.
          switch (typeValue)
          {
            case NodeType.Customer:
              imageName = "ExplorerTreeViewKundeChanged";
              break;
            case NodeType.MeasureSite:
              imageName = "ExplorerTreeViewMessortChanged";
              break;
            case NodeType.Installation:
              imageName = "ExplorerTreeViewKlimaanlageChanged";
              break;
            case NodeType.Component:
              imageName = "ExplorerTreeViewKomponenteChanged";
              break;
            default:
              imageName = TypeToUnchangedNodeImage(typeValue);
              break;
          }
          return imageName;
        }

        public string TypeToUnchangedNodeImage(NodeType typeValue)
        {
            string imageName = "ExplorerTreeViewOrdner";
            // Types with no case here, such as Unknown, keep the folder image from the
            // initialiser.
            switch (typeValue)
            {
              case NodeType.Customer:
                    imageName = "ExplorerTreeViewKunde";
                    break;
                case NodeType.MeasureSite:
                    imageName = "ExplorerTreeViewMeasuresite";
                    break;
                case NodeType.Measurement:
                    imageName = "ExplorerTreeViewMessung";
                    break;
                case NodeType.Installation:
                    imageName = "ExplorerTreeViewKlimaanlage";
                    break;
                case NodeType.Component:
                    imageName = "ExplorerTreeViewKomponente";
                    break;
                case NodeType.Instrument:
                    imageName = "ExplorerTreeViewMessgeraet";
                    break;
                case NodeType.Compuer:
                    imageName = "ExplorerTreeViewComputer";
                    break;
                default:
                    break;
            }

            return imageName;
        }

        public string TypeToAddNodeImage(NodeType typeValue)
        {
            string imageName = "ExplorerTreeViewOrdner";
            // Only five types have an add image; Instrument, Compuer and any other type keep the
            // folder image.
            switch (typeValue)
            {
                case NodeType.Customer:
                    imageName = "SymbolBarAddKunde";
                    break;
                case NodeType.MeasureSite:
                    imageName = "SymbolBarAddMessort";
                    break;
                case NodeType.Measurement:
                    imageName = "SymbolBarAddMessung";
                    break;
                case NodeType.Installation:
                    imageName = "SymbolBarAddKlimaAnlage";
                    break;
                case NodeType.Component:
                    imageName = "SymbolBarAddKomponente";
                    break;
                default:
                    break;
            }

            return imageName;
        }

        public string TypeToString(NodeType typeValue)
        {
            // The result starts with StringPrefix followed by "Node.", e.g. Customer gives
            // "Enum.Archive.Node.Customer".
            return "Enum.Archive.Node." + typeValue.ToString();
        }

        public string StringPrefix
        {
            get
            {
                return "Enum.Archive.";
            }
        }

        public NodeType StringToNodeType(string strValue)
        {
            NodeType nodeType = NodeType.Unknown;

            try
            {
                // Only the text after the last dot is parsed, so "Enum.Archive.Node.Customer"
                // gives Customer. A string without a dot, such as "Customer", is not parsed and
                // yields Unknown.
                if (strValue.Contains("."))
                {
                    string[] vals = strValue.Split(new Char[] { '.' });
                    // An empty last segment, or one that names no member, makes Enum.Parse throw
                    // ArgumentException, which is caught below and gives Unknown. The match is
                    // case-sensitive, and a numeric segment parses to that underlying value. A
                    // null strValue throws from Contains and is not caught.
                    nodeType = (NodeType)System.Enum.Parse(typeof(NodeType), vals[vals.Length - 1]);
                }
            }
            catch (ArgumentException)
            {
                nodeType = NodeType.Unknown;
            }

            return nodeType;
        }

        public string TypeToDefaultName(NodeType typeValue)
        {
            // Every type gets null, so callers receive no default name from this converter.
            return null;
        }
    }

}

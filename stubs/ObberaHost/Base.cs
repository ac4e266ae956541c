// Stand-in for the host program that loads the measurement-archive plug-ins: its base services
// (attribute keys, localisation, program types and the message box), with only what the plug-ins
// call.
using System;
using System.Resources;

namespace Obbera.Base
{
    public enum ProgramType
    {
        ComfortSoftware
    }

    public static class Converter
    {
        /// <summary>
        /// The key of an attribute type: "Enum.Archive." + enum name + "." + value, for example
        /// "Enum.Archive.StringAttributeType.Refrigerant", like the converter's keys for nodes.
        /// </summary>
        public static string TypeToString(System.Enum attributeType)
        {
            return "Enum.Archive." + attributeType.GetType().Name + "." + attributeType;
        }
    }

    public static class Localize
    {
        /// <summary>The text of the key in the resources; the key itself where there is none.</summary>
        public static string GetText(ResourceManager resourceManager, string key)
        {
            var text = resourceManager == null ? null : resourceManager.GetString(key);
            return text ?? key;
        }
    }

    public enum WPFMessageBoxButtons
    {
        OK, YesNo
    }

    public enum WPFMessageBoxImage
    {
        None, Question
    }

    public enum WPFMessageBoxResult
    {
        None, OK, Yes, No
    }

    /// <summary>
    /// The host's dialog: this stand-in prints the title and the question and reads the answer
    /// from standard input (y or yes answers Yes).
    /// </summary>
    public static class WPFMessageBox
    {
        public static WPFMessageBoxResult Show(string title, string message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image)
        {
            Console.WriteLine("{0}: {1} {2}", title, message, buttons == WPFMessageBoxButtons.YesNo ? "[y/n]" : string.Empty);
            var answer = (Console.ReadLine() ?? string.Empty).Trim().ToLowerInvariant();
            if (buttons == WPFMessageBoxButtons.OK)
            {
                return WPFMessageBoxResult.OK;
            }
            return answer == "y" || answer == "yes" ? WPFMessageBoxResult.Yes : WPFMessageBoxResult.No;
        }
    }
}

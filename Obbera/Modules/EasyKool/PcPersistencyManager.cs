/*
 * Persists the PC archive while keeping measurement XML files inside BasePath. Store makes sure
 * the folder exists and walks the node tree from the root. It copies each measurement's file into
 * BasePath, or deletes the file of a measurement marked for deletion, and then lets the base class
 * store the tree. Copying rewrites the node's MeasurementFile value to the new path, so it has to
 * happen before base.Store for the stored tree to hold that path. The explicit
 * IPersistencyManagerFileBased members forward to the inherited members.
 */
using System;
using System.IO;
using Common.Logging;
using Obbera.BusinessObjects.Archive.Interfaces;
using Obbera.BusinessObjects.Archive;
using Obbera.BusinessObjects.Instrument.Interfaces;
using Obbera.BusinessObjects.Measurement;
using Obbera.BusinessObjects.Measurement.Interfaces;
using Obbera.Framework.Archive.DA;
using Obbera.Framework.Archive.DA.Interfaces;
using Obbera.Framework.Archive.DA.Interfaces.Description;
using Obbera.Framework.Archive.DA.OleDb;
using Obbera.Modules.Interfaces;
using Obbera.Framework.Archive.BL.Interfaces;
using Obbera.Base.StructureDescription;
using Obbera.Base.StructureDescription.Enum;
using Obbera.Framework.Archive.BL.Interfaces.Description.Parameters;

namespace Obbera.Modules.EasyKool
{
    public class PcPersistencyManager : PersistencyManager, IPersistencyManagerFileBased, IPersistencyManager
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        #region Constructor

        public PcPersistencyManager()
        {
            this.ArchiveTreeDescription = null;
            BasePath = string.Empty;

        }

        #endregion
        #region IPersistencyManager
        public override void Store()
        {
            // save files
            if (!Directory.Exists(BasePath))
            {
                Directory.CreateDirectory(BasePath);
            }
            // A file error is logged and swallowed, so base.Store still runs even when some files
            // were not copied.
            try
            {
                CopyAllMeasurementFiles(m_rootNodeData);
            }
            catch (Exception exc)
            {
                Log.ErrorFormat("Error in PcPersistencyManager.Store: {0}, {1}\n{2}", exc.GetType().ToString(), exc.Message, exc.StackTrace);
            }

            base.Store();
        }

        /// <summary>
        /// Only a rooted path that does not contain BasePath is copied; a path already in the
        /// folder, or a relative one, is left as it is. File.Copy does not overwrite here, and
        /// GetNewFullPath picks a name that does not exist yet.
        /// </summary>
        private void CopyMeasurementFileToBasePath(ArchiveNodeData nodeData)
        {
            string str = ArchiveTreeDescription.GetStringValue(nodeData, StringAttributeType.MeasurementFile);

            if (str == null)
            {
                Log.ErrorFormat("Error in PcPersistencyManager.Copy:  {0} MeasurementFile empty", nodeData.Name);
                return;
            }

            if (!str.Contains(BasePath) && Path.IsPathRooted(str))
            {
                // get a new unique name
                string destFile = GetNewFullPath(Path.GetFileName(str));
                File.Copy(str, destFile, false);
                ArchiveTreeDescription.SetStringValueToNodeData(nodeData, StringAttributeType.MeasurementFile, destFile);
            }
        }

        /// <summary>
        /// Removes the file only when its path contains BasePath, so a file outside the archive
        /// folder is left in place.
        /// </summary>
        private void DeleteMeasurementFileFromBasePath(ArchiveNodeData nodeData)
        {
            string str = ArchiveTreeDescription.GetStringValue(nodeData, StringAttributeType.MeasurementFile);

            if (str == null)
            {
                Log.ErrorFormat("Error in PcPersistencyManager.Copy:  {0} MeasurementFile empty", nodeData.Name);
                return;
            }

            if (str.Contains(BasePath))
            {
                File.Delete(str);
            }
        }

        /// <summary>
        /// Builds "M0000" plus the last eight characters of firstTry, so firstTry needs at least
        /// eight characters: "abcdefgh.XML" gives "M0000efgh.XML". If that name exists, it tries
        /// M00000001.XML, M00000002.XML and so on until a free name is found.
        /// </summary>
        private string GetNewFullPath(string firstTry)
        {
            // gewuenschtes Format von firstTry: per Archive erzeugtes
            string destFile = Path.Combine(BasePath,String.Format("M{0:D4}",0)+firstTry.Substring(firstTry.Length-8,8));
            int counter = 1;
            while (File.Exists(destFile))
            {
                destFile = Path.Combine(BasePath, String.Format("M{0:D8}.XML", counter++));
            }

            return destFile;
        }

        /// <summary>
        /// Recurses into every child that is not a measurement. A measurement node is handled here,
        /// and its own children are not visited. A measurement is recognized by its description
        /// matching the PC tree's Measurement framework description.
        /// </summary>
        private void CopyAllMeasurementFiles(ArchiveNodeData node)
        {
            ArchiveTreeDescription.GetStringValue(node, StringAttributeType.MeasurementFile);

            foreach (IArchiveNodeData archiveNodeData in node.Children)
            {
                ArchiveNodeData nodeData = (ArchiveNodeData)archiveNodeData;
                var nodeDescription = ArchiveTreeDescription.ObberaArchiveNodeDescriptions[NodeType.Measurement].FrameworkNodeDescription;
                if (nodeDescription.Data == nodeData.Description)
                {
                    if (nodeData.Modification != ModificationData.Delete)
                    {
                        CopyMeasurementFileToBasePath(nodeData);
                    }
                    else
                    {
                        DeleteMeasurementFileFromBasePath(nodeData);
                    }
                }
                else
                    CopyAllMeasurementFiles(nodeData);
            }
        }
        #endregion

        #region IPersistencyManagerFileBased
        /// <summary>
        /// Must be set before Store, since every file step reads and writes values through it.
        /// </summary>
        public IObberaArchiveTreeDescription ArchiveTreeDescription
        {
            get;
            set;
        }

        public string BasePath { get; set; }

        void IPersistencyManagerFileBased.Initialize()
        {
            this.Initialize();
        }

        string IPersistencyManagerFileBased.ConnectionString
        {
            get
            {
                return this.ConnectionString;
            }
            set
            {
                this.ConnectionString = value;
            }
        }

        IArchiveTreeDescriptionData IPersistencyManagerFileBased.TreeDescriptionData
        {
            get
            {
                return this.TreeDescriptionData;
            }
            set
            {
                this.TreeDescriptionData = value;
            }
        }



        bool IPersistencyManagerFileBased.IsInitialized
        {
            get
            {
                return this.IsInitialized;
            }
        }
        #endregion
    }
}

/*
 * Static holder that creates one log manager, one database context and one configuration service
 * when the class is first used, and returns those same instances every time.
 */
using Logger;
using AccesstoolLite.Database;
using AccesstoolLite.Modules.Options.Model;
using System;

namespace AccesstoolLite
{
	public static class ServiceLocator
	{
		/// <summary>
		/// The log folder sits under the user's Personal folder, and the path is joined with
		/// literal backslashes.
		/// </summary>
		private static readonly LogManager _logManager = new LogManager(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Belritix\\Accesstool Lite\\Logs");
		public static LogManager LogManager
		{
			get { return _logManager; }
		}

		/// <summary>
		/// All callers share this single context for as long as the process runs.
		/// </summary>
		private static readonly AccesstoolLiteContext _databaseContext = new AccesstoolLiteContext();
		public static AccesstoolLiteContext DatabaseContext
		{
			get { return _databaseContext; }
		}

		private static readonly ConfigurationService _configurationService = new ConfigurationService();
		public static ConfigurationService ConfigurationService
		{
			get { return _configurationService; }
		}
	}
}

/*
 * Describes the running application's version and release date, and runs one update download at a
 * time through a shared singleton. GetNewDownloadOperation builds a download operation, routes its
 * events both to the singleton and to a caller-supplied client, and stores both. When the
 * operation raises its error or finished event, the singleton removes both routings.
 * CancelCurrentDownload acts on whichever operation was created last.
 */
using System;
using System.Security;
using FENRINEX.ApplicationUpdateChecker;

namespace AccesstoolLite.Private {
	public class ApplicationInfo {
		/// <summary>
		/// Latest application version for update
		/// </summary>
		public const string LATEST_VERSION_INFO_URL = "https://www.vendor-site.example/uploads/accesstoollite-last-version.xml";

		/// <summary>
		/// Application website
		/// </summary>
		public const string BELRITIX_WEB_URL = "http://www.vendor-site.example";

		private Version _Version;

		/// <summary>
		/// Gets the application version.
		/// </summary>
		/// <value>
		/// The application version.
		/// </value>
		public Version Version {
			get { return _Version; }
			private set { _Version = value; }
		}

		private DateTime _ReleaseDate;

		/// <summary>
		/// Gets the application release date.
		/// </summary>
		/// <value>
		/// The application release date.
		/// </value>
		public DateTime ReleaseDate {
			get { return _ReleaseDate; }
			private set { _ReleaseDate = value; }
		}

		private ApplicationInfo(Version version, DateTime releaseDate) {
			this.Version = version;
			this.ReleaseDate = releaseDate;
		}

		public static ApplicationInfo GetCurrentApplicationInfo() {
			// Reads the version of the assembly that contains this class and rebuilds it from its
			// string form into a new Version; the release date is a fixed literal.
			Version version = new Version(typeof(ApplicationInfo).Assembly.GetName().Version.ToString());
			DateTime releaseDate = new DateTime(2013, 11, 22);

			return new ApplicationInfo(version, releaseDate);
		}
	}

	/// <summary>
	/// Application update
	/// </summary>
	public class ApplicationUpdate {
		private ApplicationUpdate() {
		}

		/// <summary>
		/// Created once when the type is initialized, and the private constructor keeps it the only
		/// instance, so all callers share the stored client and operation.
		/// </summary>
		private static readonly ApplicationUpdate _Instance = new ApplicationUpdate();

		/// <summary>
		/// Gets the application update instance.
		/// </summary>
		/// <value>
		/// The application update instance.
		/// </value>
		public static ApplicationUpdate Instance {
			get { return _Instance; }
		}

		private object subscribedClient;
		private UpdateDownloadOperation currentUpdateDownloadOperation;

		/// <summary>
		/// When current updateDownloadOperation ended we will unsubscribe events
		/// </summary>
		/// <param name="data"></param>
		[EventManager.EventListener(UpdateDownloadOperation.EVENT_CONTEXT_NAME, UpdateDownloadOperation.EVENT_DOWNLOAD_ERROR)]
		[EventManager.EventListener(UpdateDownloadOperation.EVENT_CONTEXT_NAME, UpdateDownloadOperation.EVENT_DOWNLOAD_FINISHED)]
		private void CurrentUpdateDownloadOperationEnded(object data) {
			this.currentUpdateDownloadOperation.UnrouteEvents(this);
			this.currentUpdateDownloadOperation.UnrouteEvents(this.subscribedClient);
		}

		/// <summary>
		/// Create new download operation, and subscribe the client to receive message about the download progress
		/// </summary>
		/// <param name="installerUrl"></param>
		/// <param name="subscribedClient"></param>
		/// <returns></returns>
		public UpdateDownloadOperation GetNewDownloadOperation(string installerUrl, object subscribedClient) {
			// Each call overwrites the stored client and operation, so the end handler and cancel
			// act only on the latest ones.
			this.subscribedClient = subscribedClient;

			// The token constant is copied character by character into a SecureString before being
			// passed to the operation.
			SecureString secureDownloadToken = new SecureString();
			foreach (char c in Constants.DOWNLOAD_TOKEN) {
				secureDownloadToken.AppendChar(c);
			}

			this.currentUpdateDownloadOperation = new UpdateDownloadOperation(
				installerUrl,
				Constants.INSTALLER_FILENAME,
				secureDownloadToken
			);

			// Routing this object is what lets CurrentUpdateDownloadOperationEnded run when the
			// download ends.
			this.currentUpdateDownloadOperation.RouteEvents(this);
			this.currentUpdateDownloadOperation.RouteEvents(subscribedClient);

			return this.currentUpdateDownloadOperation;
		}

		public void CancelCurrentDownload() {
			// Requires GetNewDownloadOperation to have been called first, because until then the
			// field is null.
			this.currentUpdateDownloadOperation.CancelDownload();
		}
	}
}

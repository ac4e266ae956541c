/*
 * Ensures a database folder exists under the user's Personal folder, points Entity Framework's
 * default connection factory at SQLite files there, then runs the bootstrapper.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Windows;
using AccesstoolLite.Database;

namespace AccesstoolLite
{
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            string folderDb = string.Format("{0}\\Belritix\\Accesstool Lite\\Database\\", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            if (!Directory.Exists(folderDb))
                Directory.CreateDirectory(folderDb);

            // Set before the bootstrapper runs; FailIfMissing=False lets SQLite create a missing
            // database file.
            System.Data.Entity.Database.DefaultConnectionFactory = new SQLiteConnectionFactory(folderDb, "FailIfMissing=False");
            Bootstrapper bootstrap = new Bootstrapper();
            bootstrap.Run();
        }
    }
}

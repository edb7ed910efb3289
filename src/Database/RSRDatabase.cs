namespace RapidServiceRequest.Database
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using SQLite;
    using Xamarin.Forms;

    public class RSRDatabase
    {
        private const string DatabaseFilename = "rsr_data.db3";
        /// <summary>
        /// FullMutex serializes use of the connection across threads, and Create lets the first
        /// open create the file.
        /// </summary>
        private const SQLiteOpenFlags Flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.SharedCache;

        private SQLiteConnection connection;

        /// <summary>
        /// The target schema version. Each version step reads the embedded script with that number;
        /// for example, 2 reads RapidServiceRequest.Assets.SQL.Update.2.sql.
        /// </summary>
        private const int Version = 2;
        /// <summary>
        /// A line equal to this marker after trimming ends the statement collected so far.
        /// </summary>
        private const string StatementSeparator = "--BEGIN-STATEMENT--";

        private const string CreateFilePath = "RapidServiceRequest.Assets.SQL.Create.create.sql";
        private const string UpdateScriptsPath = "RapidServiceRequest.Assets.SQL.Update";

        private static string DatabasePath
        {
            get
            {
                // On Android the database sits directly in the personal folder. On other platforms
                // it sits in the Library folder next to it.
                var basePath = Device.RuntimePlatform == Device.Android ?
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) :
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "..", "Library");

                return Path.Combine(basePath, DatabaseFilename);
            }
        }
        public SQLiteConnection Connection
        {
            get
            {
                // Created on first access and reused by every later call.
                return connection ?? (connection = CreateConnection());
            }
        }

        public SQLiteConnection CreateConnection()
        {
            // With storeDateTimeAsTicks set, DateTime columns are stored as tick counts.
            return new SQLiteConnection(DatabasePath, Flags, storeDateTimeAsTicks: true);
        }

        public RSRDatabase()
        {
            Init();
        }

        public void Init()
        {
            // CreateIfNotExists must run first. Update's GetVersion opens the connection, and the
            // Create flag would make the file, after which File.Exists would skip the create
            // script.
            CreateIfNotExists();
            Update();
        }

        public void CreateIfNotExists()
        {
            if (!File.Exists(DatabasePath))
            {
                // The create script stamps the current Version, so the Update call that follows
                // finds no scripts to run.
                ExecuteFileStatements(CreateFilePath, Version);
            }
        }

        public void Update()
        {
            int currentVersion = GetVersion();
            // Example: with a stored version of 0 and Version set to 2, Update.1.sql runs and then
            // Update.2.sql.
            if (currentVersion < Version)
            {
                ExecuteUpdateScripts(currentVersion);
            }
        }

        private void ExecuteFileStatements(string sqlFilePath, int setVersion)
        {
            List<string> statementLines;
            using (Stream dbStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(sqlFilePath))
            using (StreamReader reader = new StreamReader(dbStream))
            {
                statementLines = new List<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    statementLines.Add(line);
                }
            }

            if (statementLines == null)
            {
                System.Console.WriteLine("Invalid DB file: " + sqlFilePath);
                return;
            }

            StringBuilder sb = new StringBuilder();
            try
            {
                Connection.BeginTransaction();
                foreach (var line in statementLines)
                {
                    // Lines are joined with spaces until a separator line arrives. The collected
                    // text then runs as one statement and the buffer is cleared.
                    if (line.Trim() == StatementSeparator)
                    {
                        string statement = sb.ToString();
                        if (!String.IsNullOrWhiteSpace(statement))
                        {
                            try
                            {
                                Connection.Execute(statement);
                            }
                            catch (Exception ex)
                            {
                                // A failing statement is logged and skipped. The remaining
                                // statements still run and the transaction still commits.
                                System.Console.WriteLine("DB Error: " + ex?.Message);
                                System.Console.WriteLine(statement);
                            }
                        }

                        sb.Length = 0;
                    }
                    else
                    {
                        Console.WriteLine(line);
                        sb.Append(line).Append(" ");
                    }
                }

                // Text after the last separator also runs, so a script does not have to end with
                // the marker.
                string statementLast = sb.ToString();
                if (!String.IsNullOrWhiteSpace(statementLast))
                {
                    try
                    {
                        Connection.Execute(statementLast);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("DB Error: " + ex?.Message);
                        System.Console.WriteLine(statementLast);
                    }
                }

                if (setVersion > 0)
                {
                    // user_version is set inside the same transaction as the script's statements.
                    SetVersion(setVersion);
                }

                Connection.Commit();
            }
            catch (Exception)
            {
                // Rollback handles failures outside the per-statement handlers, such as errors
                // from SetVersion or Commit.
                Connection.Rollback();
            }
        }

        private void ExecuteUpdateScripts(int currentVersion)
        {
            for (int scriptVersion = currentVersion + 1; scriptVersion <= Version; scriptVersion++)
            {
                var updateSqlPath = String.Join(".", new object[] { UpdateScriptsPath, scriptVersion, "sql" });
                ExecuteFileStatements(updateSqlPath, Version);
            }
        }

        public int GetVersion()
        {
            // A fresh database reports 0, and a null result also maps to 0.
            var val = Connection.ExecuteScalar<int?>("PRAGMA user_version");
            if (val.HasValue)
            {
                return (int)val;
            }
            return 0;
        }

        public void SetVersion(int version)
        {
            Connection.Execute(String.Format("PRAGMA user_version = '{0}'", version));
        }
    }

}

using System;

namespace RapidServiceRequest.Data
{
    //Class to return global settings for application
    public class Settings
	{
		//Is a Singleton class
		static Settings instance;
		/// <summary>
		/// The instance is created lazily with no locking.
		/// </summary>
		public static Settings Instance => instance ?? (instance = new Settings());

		//Set default values
		public Settings()
		{
			// All local data is kept under the user's documents folder.
			DataPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		}

		public string DataPath { get; }

        /// <summary>
        /// Builds DataPath followed by the given parts and creates the directory and its parents if
        /// they are missing. With no parts, the result is DataPath itself.
        /// </summary>
        public void CheckAndCreateDataPathIfNeeded(params string[] paths)
        {
			var combinedPath = System.IO.Path.Combine(paths);
			var path = System.IO.Path.Combine(DataPath, combinedPath);

			//Ensure the path exists
			if (!System.IO.Directory.Exists(path))
			{
				System.IO.Directory.CreateDirectory(path);
			}
		}
    }
}

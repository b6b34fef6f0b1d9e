namespace CLines
{
	/// <summary>
	/// Help class for getting paths for data directories and files
	/// </summary>
	static class Directories
	{
		/// <summary>
		/// Get path for filename
		/// </summary>
		public static string GetPath(string filename)
		{
			// The path is relative, so files resolve against the process working directory, not
			// the executable's folder.
			return System.IO.Path.Combine("data", filename);
		}
	}
}

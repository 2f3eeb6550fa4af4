/*
 * Stores a file path with an optional archive and duplicate index, which default to null and -1.
 */
namespace Utils
{
	public class FileSource
	{
		public string  filepath;
		public string  archive;
		public int     archiveDuplicateIndex = -1;

		public FileSource(string filepath, string archive = null, int archiveDuplicateIndex = -1)
		{
			this.filepath = filepath;
			this.archive = archive;
			this.archiveDuplicateIndex = archiveDuplicateIndex;
		}
	}
}

using System.IO;
using ICSharpCode.SharpZipLib.Core;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// This interface is used to create <see cref="ZipEntry">Zip entries</see> allowing both
	/// New or updated versions of entries to be created.
	/// By implementing this interface, special features such as non-file <see cref="Stream"/>s and
	/// <see cref="INameTransform">name transforms</see> can be supported. 
	/// </summary>
	public interface IEntryFactory
	{
		/// <summary>
		/// Make a new <see cref="ZipEntry">entry</see> from a name.
		/// </summary>
		/// <param name="fileName">The name of the file to create an entry for.</param>
		/// <returns>Returns a <see cref="ZipEntry">file entry based</see> on the fileName passed.</returns>
		ZipEntry MakeFileEntry(string fileName);
		
		/// <summary>
		/// Make a <see cref="ZipEntry"/> for a file.
		/// </summary>
		/// <param name="fileName">The name of the file to create an entry for.</param>
		/// <param name="useFileSystem">If true get details from the file system if the file exists.</param>
		/// <returns>Returns a <see cref="ZipEntry">file entry based</see> on the fileName passed.</returns>
		ZipEntry MakeFileEntry(string fileName, bool useFileSystem);

		/// <summary>
		/// Make a new <see cref="ZipEntry">directory entry</see> with the given name.
		/// </summary>
		/// <param name="directoryName">The name of the directory to create an entry for.</param>
		/// <returns>Returns a directory <see cref="ZipEntry">entry</see> based on the <paramref name="directoryName"/> passed.</returns>
		ZipEntry MakeDirectoryEntry(string directoryName);

		/// <summary>
		/// Make a new <see cref="ZipEntry">directory entry</see> with the given name.
		/// </summary>
		/// <param name="directoryName">The name of the directory to create an entry for.</param>
		/// <param name="useFileSystem">If true get details from the file system for this directory if it exists.</param>
		/// <returns>Returns a directory <see cref="ZipEntry">entry</see> based on the <paramref name="directoryName"/> passed.</returns>
		ZipEntry MakeDirectoryEntry(string directoryName, bool useFileSystem);


		/// <summary>
		/// Get/set the <see cref="INameTransform">name transform</see> to be used when creating new <see cref="ZipEntry">Entries</see>.
		/// </summary>
		INameTransform NameTransform { get; set;}
	}
}

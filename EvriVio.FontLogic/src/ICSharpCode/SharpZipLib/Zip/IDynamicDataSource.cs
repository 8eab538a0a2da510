using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines factory methods for creating new <see cref="ZipFile">archives</see>
	/// from an existing one.
	/// </summary>
	public interface IDynamicDataSource
	{
		/// <summary>
		/// Return a <see cref="Stream"/> for the <paramref name="entry"/> passed.
		/// </summary>
		/// <param name="entry">The <see cref="ZipEntry">entry</see> to open a <see cref="Stream"/> for.</param>
		/// <param name="name">The file name.</param>
		/// <returns>Returns an open <see cref="Stream"/>.</returns>
		Stream GetSource(ZipEntry entry, string name);
	}

	/// <summary>
	/// Provides a static way to obtain a source of data for an entry.
	/// </summary>	
	public interface IStaticDataSource
	{
		/// <summary>
		/// Get a <see cref="Stream"/> providing data.
		/// </summary>
		/// <returns>Returns a <see cref="Stream"/> provinding data.</returns>
		Stream GetSource();
	}
}

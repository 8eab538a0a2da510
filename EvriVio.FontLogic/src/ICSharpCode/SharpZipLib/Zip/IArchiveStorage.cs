using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines safety modes for updating a zip or jar file.
	/// </summary>
	public enum FileUpdateMode
	{
		/// <summary>
		/// Perform all updates on temporary files ensuring that the original file is saved.
		/// </summary>
		Safe,
		
		/// <summary>
		/// Update the archive directly, which is faster but less safe.
		/// </summary>
		Direct,
	}

	/// <summary>
	/// The Base ZipFile class supports an extra layer special handling through this interface.
	/// It provides the caller the opportunity to support alternative Stream types
	/// and implement behaviors not provided in the default ZipFile class like Open Exclusive, etc..
	/// This interface is used by various static methods in the ZipFile class, and instances of this interface may
	/// be provided to the ZipFile constructors.
	/// </summary>
	public interface IArchiveStorage
	{
		/// <summary>
		/// Update mode.
		/// </summary>
		FileUpdateMode UpdateMode { get; }

		/// <summary>
		/// Get the stream to use as temporary storage when updating disk base archives.
		/// This method is not used for in-memory based archives.  Because no name is provided for the
		/// temporary storage, the caller must provide one or randomize the name however he or she wants.  The caller
		/// must also handle the clean up of the temporary files this method may return when disposing or finalizing
		/// this instance.
		/// </summary>
		/// <returns></returns>
		Stream GetTemporaryOutput();
		
		/// <summary>
		/// Convert the temporary Stream to the final Stream used to read the contents of the archive.  This may be the
		/// same Stream instance returned from GetTemporaryStorageStream.  For example, in the case of an in-memory
		/// archive, a MemoryStream is returned from GetTemporaryStorageStream and the same MemoryStream is returned
		/// from ConvertTemporaryToFinalStream after resetting the stream pointer.
		/// </summary>
		/// <returns>The final archive stream.</returns>
		Stream ConvertTemporaryToFinal();
		
		/// <summary>
		/// Make a copy of the source archive Stream to use for temporary storage when updating.
		/// The primary use of this function is to copy in-memory archives to disk for updating.
		/// </summary>
		/// <param name="stream">The archive stream to base a copy of.</param>
		/// <returns>The new temporary stream.</returns>
		Stream MakeTemporaryCopy(Stream stream);
		
		/// <summary>
		/// Open the input stream for an existing archive in preparation for modifying the contents.
		/// </summary>
		/// <param name="stream">The archive stream.</param>
		/// <returns>An updateable stream for the archive.</returns>
		Stream OpenForDirectUpdate(Stream stream);
		
		/// <summary>
		/// Dispose of the instance of this interface.  This is the last method that will be called so you may want to call
		/// Close on the input Stream if you haven't done so already, clean up any temporary storage, etc...  You do not need to
		/// close the ZipOutputStream as that will be done for you after calling this method if it is open.
		/// </summary>
		void Dispose();
	} 
}

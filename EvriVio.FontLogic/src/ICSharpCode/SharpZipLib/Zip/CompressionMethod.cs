namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// The kind of compression used for an entry in an archive.
	/// </summary>
	public enum CompressionMethod
	{
		/// <summary>
		/// Compression method 0.  No compression is used.
		/// </summary>
		Stored = 0,
		
		/// <summary>
		/// Compression method 8.  Defalted
		/// </summary>
		Deflated = 8,
		
		/// <summary>
		/// Compression method 9. Deflate64(tm)
		/// </summary>
		Deflate64 = 9,

		/// <summary>
		/// Compression method 11. Using BZip2
		/// </summary>
		BZip2 = 11,

		/// <summary>
		/// WinZip special for AES encryption, 'Wz'.
		/// </summary>
		WinZipAES = 99,
	}
}

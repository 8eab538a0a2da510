namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Indicates the file attribute format for zip entries
	/// </summary>
	public enum HostSystemID
	{
		/// <summary>
		/// The host is the original Dos.
		/// </summary>
		Msdos = 0x00,
		
		/// <summary>
		/// AmigaDos host.
		/// </summary>
		Amiga = 0x01,
		
		/// <summary>
		/// The Open Vms file system.
		/// </summary>
		OpenVms = 0x02,
		
		/// <summary>
		/// The UNIX file system.
		/// </summary>
		Unix = 0x03,
		
		/// <summary>
		/// VM/CMS host.
		/// </summary>
		VMCms = 0x04,
		
		/// <summary>
		/// Atari host.
		/// </summary>
		AtariST = 0x05,
		
		/// <summary>
		/// OS/2 or NT's HPFS host.
		/// </summary>
		OS2 = 0x06,
		
		/// <summary>
		/// Macintosh host.
		/// </summary>
		Macintosh = 0x07,
		
		/// <summary>
		/// Z-System host.
		/// </summary>
		ZSystem = 0x08,
		
		/// <summary>
		/// CP/M host.
		/// </summary>
		Cpm = 0x09,
		
		/// <summary>
		/// WindowsNT Host.  This value is not defined in the pkware standards document.
		/// </summary>
		WindowsNT = 0x0A,
		
		/// <summary>
		/// MVS host.
		/// </summary>
		MVS = 0x0B,
		
		/// <summary>
		/// VSE host.
		/// </summary>
		Vse = 0x0C,
		
		/// <summary>
		/// Acorn Risc host.
		/// </summary>
		AcornRisc = 0x0D,
		
		/// <summary>
		/// Vfat host.
		/// </summary>
		Vfat = 0x0E,
		
		/// <summary>
		/// Alternate Mvs host.
		/// </summary>
		AlternateMvs = 0x0F,
		
		/// <summary>
		/// Beos host.
		/// </summary>
		BeOS = 0x10,
		
		/// <summary>
		/// Tandem host.
		/// </summary>
		Tandem = 0x11,
		
		/// <summary>
		/// OS400 host.
		/// </summary>
		OS400 = 0x12,
		
		/// <summary>
		/// OS/X (Darwin) host.
		/// </summary>
		OSX = 0x13,

		/// <summary>
		/// WinZip AES host.
		/// </summary>
		WinZipAES = 0x63,

	}
}

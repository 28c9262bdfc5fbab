/*
 * Wraps one native export that copies a file to a mobile device. copyFileToDevice splits both full
 * paths at their last backslash into a folder and a file name, then passes the four parts to the
 * DLL. folderExistsMobile returns true for any input.
 */
using System;
using System.Runtime.InteropServices;

namespace KBWindowsApp
{
	// copies files from the desktop to the mobile device
	internal class Sync
	{
		[DllImport("C:\\shared data\\programs\\ver4\\InfoSyncDesktop\\Debug\\InfoSyncDesktop.dll", EntryPoint = "CopyFileToDevice")]
		public static extern bool _CopyFileToDevice(string sourceFolderName, string sourceFilename, string destFolderName, string destFilename);

		public bool folderExistsMobile(string folderName)
		{
			return true;
		}

		// splits both full names into folder and file name and copies the file
		public bool copyFileToDevice(string sourceFileFullName, string destinationFileFullName)
		{
			string sourceFolder = string.Empty;
			string sourceFile = string.Empty;
			string destFolder = string.Empty;
			string destFile = string.Empty;
			int pos = -1;
			try
			{
				// pos > 0 rejects a name with no backslash or with only a leading one. For
				// example, "C:\a\b.txt" gives the folder "C:\a" and the file "b.txt".
				pos = sourceFileFullName.LastIndexOf("\\");
				if( pos > 0 )
				{
					sourceFolder = sourceFileFullName.Substring(0, pos);
					pos++;
					sourceFile = sourceFileFullName.Substring(pos, sourceFileFullName.Length - pos);
				}
				else
					return false;

				pos = destinationFileFullName.LastIndexOf("\\");
				if( pos > 0 )
				{
					destFolder = destinationFileFullName.Substring(0, pos);
					pos++;
					destFile = destinationFileFullName.Substring(pos, destinationFileFullName.Length - pos);
				}
				else
					return false;

				// The DLL's boolean result is returned unchanged.
				return _CopyFileToDevice( sourceFolder, sourceFile, destFolder, destFile );
			}
			catch
			{
				// Any exception, including a failure to load the DLL when it is first called, is
				// returned as false.
				return false;
			}
		}

		public Sync()
		{}
	}
}

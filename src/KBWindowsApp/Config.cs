/*
 * Keeps two infoBox settings, a save-locally flag and an XML file path, in infoBox.config in the
 * current working directory. GetVariables reloads both through readConfigFile before returning
 * them, and SetVariables writes both to the file and to the fields. If the file is missing or
 * can't be parsed, the reader falls back to defaults through SetVariables, so a read can rewrite
 * the file.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;

namespace KBWindowsApp
{
	/// <summary>
	/// Encapsulation of the infoBox preferences. 
	/// </summary>
	public class Config
	{
		#region Private Instance Variables

		private bool SaveLocal;
		private string XmlFileName;

		#endregion

		#region Constructors

		public Config()
		{
		}

		#endregion

		#region Public Instance Methods

		public ArrayList GetVariables()
		{
			readConfigFile();

			ArrayList arr = new ArrayList();
			// Index 0 holds the bool and index 1 the path, so callers cast by position.
			arr.Add(SaveLocal);
			arr.Add(XmlFileName);

			return arr;
		}

		public void SetVariables(bool SaveLocally, string fileName)
		{
			string currentDir = Directory.GetCurrentDirectory();

			writeToFile("fileName=" + fileName, "SaveLocally=" + Convert.ToString(SaveLocally), currentDir + "\\infoBox.config");

			SaveLocal = SaveLocally;
			XmlFileName = fileName;
		}

		#endregion

		#region Private Methods

		private void writeToFile(string filename, string saveLocal, string FileNameAndPath)
		{
			try
			{
				// first try to delete the old one
				try
				{
					// File.OpenWrite does not truncate, so deleting first keeps shorter new
					// content from leaving old bytes at the end.
					if (File.Exists(FileNameAndPath))
						File.Delete(FileNameAndPath);
				}
				catch
				{
				}

				FileStream fileStream = File.OpenWrite(FileNameAndPath);
				StreamWriter writer = new StreamWriter(fileStream);
				// The reader finds the end of each value by "\r", so the lines end in "\r\n" on
				// every platform.
				writer.NewLine = "\r\n";

				writer.WriteLine(filename);
				writer.WriteLine(saveLocal);

				writer.Flush();
				writer.Close();

				fileStream.Close();
			}
			catch
			{}
		}

		private void readConfigFile()
		{
			string programFilesDirectory = "Program Files";

			string path = Directory.GetCurrentDirectory() + "\\infoBox.config";

			if (File.Exists(path))
			{
				StreamReader sr = new StreamReader(path);
				
				String line = sr.ReadToEnd();
				try
				{
					// Each value starts after its key (9 and 12 are the key lengths) and ends at
					// the next "\r"; for "fileName=a.xml\r\n" the start is 9 and the length
					// 14-9=5, giving "a.xml".
					int filenameindex = line.IndexOf("fileName=") + 9;
					int saveLocalindex = line.IndexOf("SaveLocally=") + 12;
					int filenamelength = line.IndexOf("\r", filenameindex) - filenameindex;
					int saveLocallength = line.IndexOf("\r", saveLocalindex) - saveLocalindex;

					// With no "\r" after a value, IndexOf gives -1 and the length goes negative,
					// so the value runs to the end of the text.
					if (filenamelength < 0)
						filenamelength = line.Length - filenameindex;
					if (saveLocallength < 0)
						saveLocallength = line.Length - saveLocalindex;


					XmlFileName = line.Substring(filenameindex, filenamelength).ToString();
					SaveLocal = Convert.ToBoolean(line.Substring(saveLocalindex, saveLocallength));
				}
				catch
				{
					sr.Close();

					// the folder of the path stored below, on the system drive
					string driveFolder = Environment.SystemDirectory.ToString().Substring(0, 2) + "\\" + programFilesDirectory;
					if (!Directory.Exists(driveFolder + "\\infoBox"))
						Directory.CreateDirectory(driveFolder + "\\infoBox");

					// Substring(0, 2) takes the drive letter and colon of the system folder, such
					// as "C:", giving C:\Program Files\infoBox\infoBox.xml with saving locally on.
					SetVariables(true, Environment.SystemDirectory.ToString().Substring(0, 2) + "\\" + programFilesDirectory + "\\infoBox\\infoBox.xml");
				}
				finally
				{
					sr.Close();
				}
			}
			else
			{
				// if the file does not exist

				SetVariables(true, Environment.SystemDirectory.ToString().Substring(0, 2) + "\\" + programFilesDirectory + "\\infoBox\\infoBox.xml");
			}
		}

		#endregion
	}
}

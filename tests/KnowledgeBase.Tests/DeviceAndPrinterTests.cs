using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using KBWindowsApp;
using Xunit;

namespace KnowledgeBase.Tests
{
	/// <summary>
	/// Printing on the default printer (the PDF printer here) and copying the knowledge base to
	/// the mobile device (the device folder of the stand-in library).
	/// </summary>
	public class DeviceAndPrinterTests : KnowledgeBaseTest
	{
		[Fact]
		public void PrintPutsTheRowsOnAPrintedPage()
		{
			DataSet ds = new DataSet();
			DataTable table = ds.Tables.Add("xmlDT");
			table.Columns.Add("Issue");
			table.Rows.Add("Paper jam in tray " + Guid.NewGuid().ToString("N").Substring(0, 8));
			PrintForm print = Track(new PrintForm(ds));
			DateTime started = DateTime.Now.AddSeconds(-1);

			Click(print, "PrintButton_Click");

			Assert.Contains("Issue: " + table.Rows[0][0], PrintedSince(started));
		}

		// the text of the PDF files that the PDF printer writes, waiting up to a minute for them
		private static string PrintedSince(DateTime started)
		{
			string pdfFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
			string text = "";
			for (int wait = 0; wait < 60 && text == ""; wait++)
			{
				Thread.Sleep(1000);
				if (!Directory.Exists(pdfFolder))
					continue;
				foreach (string pdf in Directory.GetFiles(pdfFolder, "*.pdf"))
				{
					if (File.GetLastWriteTime(pdf) >= started)
					{
						Process pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
						text += pdftotext.StandardOutput.ReadToEnd();
						pdftotext.WaitForExit();
					}
				}
			}
			return text;
		}

		[Fact]
		public void SyncCopiesTheFileIntoTheDeviceFolder()
		{
			string device = Path.Combine(Folder, "device");
			Environment.SetEnvironmentVariable("KB_DEVICE_DIR", device);
			File.WriteAllText(Path.Combine(Folder, "infoBox.xml"), "<information />");
			Sync sync = new Sync();

			Assert.True(sync.copyFileToDevice(KbFile, "\\Program Files\\infoBox\\infoBox.xml"));
			Assert.Equal("<information />", File.ReadAllText(Path.Combine(device, "Program Files", "infoBox", "infoBox.xml")));
			Assert.False(sync.copyFileToDevice("infoBox.xml", "\\Program Files\\infoBox\\infoBox.xml"));
			Assert.False(sync.copyFileToDevice(Folder + "\\missing.xml", "\\Program Files\\infoBox\\infoBox.xml"));
		}
	}
}

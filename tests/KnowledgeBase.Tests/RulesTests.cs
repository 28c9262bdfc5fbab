/*
 * Checks the rules under the form jobs directly on their classes: xmlInterface's search filters
 * and insert message, the settings that Config and SaveFormatx store, and the print form's
 * file-name check. The constructor points the settings at the seeded local file, so counts start
 * from its six articles.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using KBWindowsApp;
using kb;
using Xunit;

namespace KnowledgeBase.Tests
{
	/// <summary>
	/// The rules that the jobs rest on: the search's filters, the settings file, the add message
	/// and the print form's file name.
	/// </summary>
	public class RulesTests : KnowledgeBaseTest
	{
		private readonly xmlInterface xmlin;

		public RulesTests()
		{
			UseLocalFile();
			xmlin = new xmlInterface();
		}

		/// <summary>
		/// An empty string leaves that filter off.
		/// </summary>
		private int Count(string words, string begin, string end, string category, string subCategory)
		{
			return new xmlInterface().GetSearchDS(words, 0, begin, end, category, subCategory, KbFile).Tables["xmlDT"].Rows.Count;
		}

		[Fact]
		public void SearchNeedsEveryWordInAnyFieldOfTheArticle()
		{
			// Matching ignores case, every word must be found, and help matches all six, which
			// share it as their category.
			Assert.Equal(1, Count("SQL DATABASE", "", "", "", ""));
			Assert.Equal(0, Count("SQL printer", "", "", "", ""));
			Assert.Equal(6, Count("help", "", "", "", ""));
		}

		[Fact]
		public void SearchKeepsArticlesInsideTheDateRange()
		{
			// Dates go in as MM/dd/yyyy; the seeded articles fall on today, so a range ending
			// today holds all six and one ending yesterday none.
			string yesterday = DateTime.Now.AddDays(-1).ToString("MM/dd/yyyy");
			string today = DateTime.Now.ToString("MM/dd/yyyy");
			string tomorrow = DateTime.Now.AddDays(1).ToString("MM/dd/yyyy");
			string lastWeek = DateTime.Now.AddDays(-7).ToString("MM/dd/yyyy");

			Assert.Equal(6, Count("", yesterday, tomorrow, "", ""));
			Assert.Equal(0, Count("", lastWeek, yesterday, "", ""));
			Assert.Equal(6, Count("", lastWeek, today, "", ""));
		}

		[Fact]
		public void SearchFiltersOnCategoryAndSubcategory()
		{
			// Adds a seventh article; " All...", with its leading space, turns a filter off, so
			// help with it gives 6 and it as the category gives 7.
			xmlin.reInsertNode(KbFile, "", "printers", "Paper jam", "", "", "", "");

			Assert.Equal(1, Count("", "", "", "printers", ""));
			Assert.Equal(6, Count("", "", "", "help", " All..."));
			Assert.Equal(3, Count("", "", "", "help", "Options"));
			Assert.Equal(7, Count("", "", "", " All...", ""));
		}

		[Fact]
		public void SettingsReadBackWhatWasWritten()
		{
			Config config = new Config();

			config.SetVariables(false, "localhost");
			// A new Config reads back, so the values must come from the stored settings.
			ArrayList settings = new Config().GetVariables();

			Assert.Equal(false, settings[0]);
			Assert.Equal("localhost", settings[1]);
		}

		[Fact]
		public void RegistrySettingsKeepTheStorageChoiceWhenNoServerIsStored()
		{
			SaveFormatx registry = new SaveFormatx();
			registry.SetFormatLocally(false);
			// With false, DeleteValue does not throw when the value is already absent.
			Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\MITENIX\\KnowledgeBase", true).DeleteValue("SQLSERVER", false);

			Assert.Equal("false", registry.GetSqlServerName());
			Assert.False(registry.SaveFormatLocally());
		}

		[Fact]
		public void AddWithoutACategoryLeavesTheFileAsItIs()
		{
			Assert.Equal("Enter New section name or Select an Area", xmlin.reInsertNode(KbFile, "", "", "Paper jam", "", "", "", ""));
			// An empty return means the insert went through, giving 6 + 1 = 7.
			Assert.Equal("", xmlin.reInsertNode(KbFile, "", "printers", "Paper jam", "", "", "", ""));
			Assert.Equal(7, xmlin.GetItemAmount(KbFile));
		}

		[Fact]
		public void PrintToFileNeedsAnExistingFolder()
		{
			PrintForm print = Track(new PrintForm(new DataSet()));
			CheckBox toFile = Field<CheckBox>(print, "WriteToFileBox");
			TextBox fileName = Field<TextBox>(print, "FileNameTextBox");

			toFile.Checked = true;
			fileName.Text = Folder + "\\out.txt";
			// With writing to a file on, the folder must exist and the bare out.txt fails; with it
			// off any name passes.
			Assert.True((bool)Call(print, "ValidateFilename"));
			fileName.Text = Folder + "\\missing\\out.txt";
			Assert.False((bool)Call(print, "ValidateFilename"));
			fileName.Text = "out.txt";
			Assert.False((bool)Call(print, "ValidateFilename"));
			toFile.Checked = false;
			Assert.True((bool)Call(print, "ValidateFilename"));
		}

		[Fact]
		public void OptionsShowTheStoredDatabaseChoice()
		{
			new Config().SetVariables(false, "localhost");

			Form opener = Track(new Form());
			OptionsForm options = Track(new OptionsForm());
			options.Owner = opener;

			// Database storage and a server name in the settings show up on the options form built
			// without arguments.
			Assert.True(Field<RadioButton>(options, "DatabaseRadioButton").Checked);
			Assert.Equal("localhost", Field<string>(options, "SQLServerName"));
		}
	}
}

/*
 * Runs each job on the local knowledge-base file by building the form the main window would open,
 * setting its controls by field name and calling its handlers directly. Results are checked on the
 * form's labels and grid and in the file through xmlInterface. The helpers track every form they
 * build, so the base class disposes it when the test ends. Most counts rest on the file starting
 * with six articles under the one category help.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;
using KBWindowsApp;
using kb;
using Xunit;

namespace KnowledgeBase.Tests
{
	/// <summary>
	/// The jobs on the local knowledge-base file, through the forms as the main window opens them.
	/// </summary>
	public class LocalJobsTests : KnowledgeBaseTest
	{
		/// <summary>
		/// A plain form set as the owner of the search and options forms.
		/// </summary>
		private readonly Form opener;

		public LocalJobsTests()
		{
			opener = Track(new Form());
			// Stores settings that choose local storage and name KbFile, so forms and classes that
			// read the settings find this test's file.
			UseLocalFile();
			// The instance is dropped at once; only what its constructor does counts, and the
			// tests expect the six-article file afterwards.
			new xmlInterface();
		}

		/// <summary>
		/// Types the words and runs the search without a click; the results land in the form's ds
		/// field.
		/// </summary>
		private SearchForm Search(string words)
		{
			SearchForm search = Track(new SearchForm("MainForm", 0, 461, 0, 624, true, KbFile));
			search.Owner = opener;
			search.Show();
			Field<TextBox>(search, "SearchTextBox").Text = words;
			Call(search, "SearchCriteria");
			return search;
		}

		private static DataTable Results(SearchForm search)
		{
			return Field<DataSet>(search, "ds").Tables[0];
		}

		/// <summary>
		/// The id list holds the id as a number, so Convert.ToInt32 throws for an id that is not
		/// numeric.
		/// </summary>
		private ItemDetailForm Details(string id)
		{
			ArrayList idList = new ArrayList();
			idList.Add(Convert.ToInt32(id));
			return Track(new ItemDetailForm("SearchForm", id, 0, 461, 0, 624, new RefreshTrigger(), true, idList, KbFile));
		}

		/// <summary>
		/// The message label is read after Close; the form stays tracked until the base class
		/// disposes it.
		/// </summary>
		private string AddArticle(string issue, string category, string subCategory)
		{
			AddForm add = Track(new AddForm("MainForm", 0, 461, 0, 624, true, KbFile));
			add.Show();
			Field<TextBox>(add, "IssueTextBox").Text = issue;
			Field<TextBox>(add, "NewCategoryTextBox").Text = category;
			Field<TextBox>(add, "SubCategoryTextBox").Text = subCategory;
			Click(add, "SaveButton_Click");
			add.Close();
			return Field<Label>(add, "MsgLabel").Text;
		}

		[Fact]
		public void StartWithTheShippedSettingsCreatesTheSeededFile()
		{
			// Overwrites the settings that the constructor wrote with the shipped ones and deletes
			// the file, so MainForm must create it.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "infoBox.config"), Path.Combine(Folder, "infoBox.config"), true);
			File.Delete(KbFile);

			Track(new MainForm());

			xmlInterface xmlin = new xmlInterface();
			// The count uses the combined path and the sections use the backslash form, so both
			// spellings must name the one file.
			Assert.Equal(6, xmlin.GetItemAmount(Path.Combine(Folder, "infoBox.xml")));
			Assert.Equal(new string[] { "help" }, xmlin.GetSections(KbFile).ToArray());
		}

		[Fact]
		public void SearchListsTheArticlesWithEveryWord()
		{
			SearchForm search = Search("storage options");

			Assert.Equal("2 articles found", Field<Label>(search, "EntryNumber").Text);
			DataTable results = Results(search);
			Assert.Equal("Change where data is stored", results.Rows[0]["Issue"]);
			Assert.Equal("Stored data in a SQL database", results.Rows[1]["Issue"]);
			Assert.Equal("(View Details) ", results.Rows[0]["ViewDetails"]);
		}

		[Fact]
		public void SearchTellsWhenNothingIsFound()
		{
			SearchForm search = Search("printer");

			Assert.Equal("No results found", Field<Label>(search, "MsgLabel").Text);
			Assert.Equal("0 articles found", Field<Label>(search, "EntryNumber").Text);
		}

		[Fact]
		public void SearchRefusesAnEndDateBeforeTheBeginDate()
		{
			// The first, empty search shows the form; the second run, with tomorrow as begin and
			// yesterday as end, must give the message instead of results.
			SearchForm search = Search("");
			Field<CheckBox>(search, "dateCheckBox").Checked = true;
			Field<DateTimePicker>(search, "dateTimePicker1").Value = DateTime.Now.AddDays(1);
			Field<DateTimePicker>(search, "dateTimePicker2").Value = DateTime.Now.AddDays(-1);

			Call(search, "SearchCriteria");

			Assert.Equal("End date is before Begin date", Field<Label>(search, "MsgLabel").Text);
		}

		[Fact]
		public void ViewDetailsShowsTheArticleWithPreviousAndNext()
		{
			SearchForm search = Search("help");
			DataGrid grid = Field<DataGrid>(search, "dataGrid");

			// Selecting a cell in row 1 opens the detail form, owned by the search, without any
			// handler being called.
			grid.CurrentCell = new DataGridCell(1, 0);

			ItemDetailForm detail = (ItemDetailForm)search.OwnedForms[0];
			TextBox issue = Field<TextBox>(detail, "IssueTextBox");
			Assert.Equal(Results(search).Rows[1]["Issue"], issue.Text);
			// Rows step 1 to 2, then back to 1 and 0, where Previous is disabled.
			Click(detail, "NextButton_Click");
			Assert.Equal(Results(search).Rows[2]["Issue"], issue.Text);
			Click(detail, "PreviousButton_Click");
			Click(detail, "PreviousButton_Click");
			Assert.Equal(Results(search).Rows[0]["Issue"], issue.Text);
			Assert.False(Field<Button>(detail, "PreviousButton").Enabled);
		}

		[Fact]
		public void UpdateSavesTheArticleAndTheSearchShowsItWhenShownAgain()
		{
			SearchForm search = Search("help");
			Field<DataGrid>(search, "dataGrid").CurrentCell = new DataGridCell(0, 0);
			ItemDetailForm detail = (ItemDetailForm)search.OwnedForms[0];

			Field<TextBox>(detail, "IssueTextBox").Text = "How to write articles";
			Click(detail, "UpdateButton_Click");
			// Called as when the form is shown again; the count staying at 6 shows the article was
			// changed, not added.
			Call(search, "SearchForm_Activated", null, EventArgs.Empty);

			Assert.Equal("Article updated", Field<Label>(detail, "MsgLabel").Text);
			Assert.Equal("How to write articles", Results(search).Rows[0]["Issue"]);
			Assert.Equal(6, Results(search).Rows.Count);
		}

		[Fact]
		public void UpdateToAnotherCategoryMovesTheArticle()
		{
			ItemDetailForm detail = Details("2");
			Field<TextBox>(detail, "CategoryTextBox").Text = "faq";
			Field<TextBox>(detail, "SubCategoryTextBox").Text = "adding";

			Click(detail, "UpdateButton_Click");

			xmlInterface xmlin = new xmlInterface();
			// After the move, id 2 is gone and the article returns as id 8; the list holds the
			// category at 0, the issue at 1 and the subcategory at 6.
			Assert.Empty(xmlin.GetItemData(KbFile, "2"));
			ArrayList moved = xmlin.GetItemData(KbFile, "8");
			Assert.Equal("faq", moved[0]);
			Assert.Equal("How to add articles", moved[1]);
			Assert.Equal("adding", moved[6]);
			Assert.Equal("faq", Field<TextBox>(detail, "CategoryTextBox").Text);
		}

		[Fact]
		public void DeleteRemovesTheArticleAndAnEmptiedSubcategory()
		{
			AddArticle("Paper jam", "printers", "laser");
			xmlInterface xmlin = new xmlInterface();

			// Article 8 is the one just added, so 6 + 1 - 2 = 5 articles remain, and laser
			// vanishing from the text shows the emptied subcategory went too.
			Click(Details("2"), "DeleteButton_Click");
			Click(Details("8"), "DeleteButton_Click");

			Assert.Empty(xmlin.GetItemData(KbFile, "2"));
			Assert.Empty(xmlin.GetItemData(KbFile, "8"));
			Assert.DoesNotContain("laser", File.ReadAllText(Path.Combine(Folder, "infoBox.xml")));
			Assert.Equal(5, xmlin.GetItemAmount(KbFile));
		}

		[Fact]
		public void AddWritesTheArticleUnderANewCategoryAndSubcategory()
		{
			Assert.Equal("Article added", AddArticle("Paper jam", "printers", "laser"));

			DataSet found = new xmlInterface().GetSearchDS("jam", 0, "", "", "printers", "laser", KbFile);
			Assert.Equal("Paper jam", found.Tables["xmlDT"].Rows[0]["Issue"]);

			// An apostrophe and angle brackets, which mean something in XML markup, must be stored
			// and matched exactly.
			Assert.Equal("Article added", AddArticle("Scan is dark", "scanners", "Joe's <A4>"));
			found = new xmlInterface().GetSearchDS("", 0, "", "", "scanners", "Joe's <A4>", KbFile);
			Assert.Equal("Scan is dark", found.Tables["xmlDT"].Rows[0]["Issue"]);
		}

		[Fact]
		public void AddRequiresTheIssueAndTheCategory()
		{
			Assert.Equal("Enter an Issue", AddArticle("", "printers", ""));
			Assert.Equal("Enter New section name or Select an Area", AddArticle("Paper jam", "", ""));
			// The count still at 6 shows neither refused add wrote anything.
			Assert.Equal(6, new xmlInterface().GetItemAmount(KbFile));
		}

		[Fact]
		public void DeleteCategoryRemovesTheSelectedCategoryOnly()
		{
			AddArticle("Paper jam", "printers", "");
			DeleteCategoryForm delete = Track(new DeleteCategoryForm(0, 461, 0, 624, true, KbFile));
			delete.Show();
			ListBox list = Field<ListBox>(delete, "CategoryListBox");

			// With nothing selected the delete does nothing and both help and printers stay
			// listed.
			list.SelectedIndex = -1;
			Click(delete, "DeleteButton_Click");
			Assert.Equal(2, list.Items.Count);

			list.SelectedItem = "help";
			Click(delete, "DeleteButton_Click");
			Assert.Equal(new string[] { "printers" }, new xmlInterface().GetSections(KbFile).ToArray());
		}

		[Fact]
		public void StorageOptionsMovesTheFileToAnotherFolder()
		{
			string other = Path.Combine(Folder, "other");
			Directory.CreateDirectory(other);
			OptionsForm options = Track(new OptionsForm(true, KbFile));
			options.Owner = opener;
			Field<TextBox>(options, "locationTextBox").Text = other;

			Click(options, "OkButton_Click");

			ArrayList settings = new Config().GetVariables();
			Assert.Equal(true, settings[0]);
			// The new location is the folder plus the backslash file name, and all six articles
			// are found there.
			Assert.Equal(other + "\\infoBox.xml", settings[1]);
			Assert.Equal(6, new xmlInterface().GetItemAmount(Path.Combine(other, "infoBox.xml")));
		}

		[Fact]
		public void StorageOptionsRefusesAFolderThatDoesNotExist()
		{
			OptionsForm options = Track(new OptionsForm(true, KbFile));
			options.Owner = opener;
			Field<TextBox>(options, "locationTextBox").Text = Path.Combine(Folder, "missing");

			Click(options, "OkButton_Click");

			Assert.Equal("Invalid Path location", Field<Label>(options, "MsgLabel").Text);
			// The stored file name is unchanged by the refused folder.
			Assert.Equal(KbFile, new Config().GetVariables()[1]);
		}

		[Fact]
		public void PrintWritesTheResultsToAFile()
		{
			SearchForm search = Search("storage options");
			string summary = Folder + "\\summary.txt";
			string details = Folder + "\\details.txt";

			PrintToFile(search, summary, false);
			PrintToFile(search, details, true);
			// The folder does not exist, so this print must be refused.
			PrintForm refused = PrintToFile(search, Folder + "\\missing\\summary.txt", false);

			Assert.Contains("Issue: Change where data is stored", File.ReadAllText(Path.Combine(Folder, "summary.txt")));
			Assert.Contains("Response: From the main window, click Tools / Storage Options.  If using file storage",
				File.ReadAllText(Path.Combine(Folder, "details.txt")));
			// The missing folder is not created, the refused form stays open, and the search's
			// data set still gives its two rows.
			Assert.False(Directory.Exists(Path.Combine(Folder, "missing")));
			Assert.Equal("Invalid Path location", Field<Label>(refused, "MsgLabel").Text);
			Assert.False(refused.IsDisposed);
			Assert.Equal(2, new xmlInterface(Folder).ConvertDataSets(Field<DataSet>(search, "ds")).Tables["xmlDT"].Rows.Count);
		}

		[Fact]
		public void SearchOpenedWithoutArgumentsTakesTheStoredSettings()
		{
			SearchForm search = Track(new SearchForm());

			// These values come from the settings that the constructor stored.
			Assert.True(Field<bool>(search, "LocalSave"));
			Assert.Equal(KbFile, Field<string>(search, "configFileName"));
		}

		[Fact]
		public void DeleteCategoryAfterPrintingDetailsKeepsTheOtherArticles()
		{
			AddArticle("Paper jam", "printers", "");
			PrintToFile(Search("storage options"), Folder + "\\details.txt", true);
			DeleteCategoryForm delete = Track(new DeleteCategoryForm(0, 461, 0, 624, true, KbFile));
			delete.Show();

			Field<ListBox>(delete, "CategoryListBox").SelectedItem = "printers";
			Click(delete, "DeleteButton_Click");

			xmlInterface xmlin = new xmlInterface();
			Assert.Equal(new string[] { "help" }, xmlin.GetSections(KbFile).ToArray());
			// Deleting printers removes only its one added article, leaving the six under help.
			Assert.Equal(6, xmlin.GetItemAmount(KbFile));
		}

		private PrintForm PrintToFile(SearchForm search, string fileName, bool details)
		{
			// The print form gets the search's own data set, and the returned form lets callers
			// read its message.
			PrintForm print = Track(new PrintForm(Field<DataSet>(search, "ds")));
			Field<RadioButton>(print, "DetailsRadioButton").Checked = details;
			Field<CheckBox>(print, "WriteToFileBox").Checked = true;
			Field<TextBox>(print, "FileNameTextBox").Text = fileName;
			Click(print, "PrintButton_Click");
			return print;
		}
	}
}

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
	/// The jobs in database mode, on the SQL Server stand-in at localhost: Storage Options creates
	/// database KB, and each test starts with no articles.
	/// </summary>
	public class DatabaseJobsTests : KnowledgeBaseTest
	{
		/// <summary>
		/// Every form and DB here points at this name; the refusal test uses "localhost,1" instead,
		/// the same host on port 1.
		/// </summary>
		private const string Server = "localhost";
		private readonly Form opener;

		public DatabaseJobsTests()
		{
			opener = Track(new Form());
			// The expected value joins, with '|', the text shown after applying and the text shown
			// after OK: "Using server localhost" and then an empty message, so the server was
			// accepted and OK raised no error.
			Assert.Equal("Using server " + Server + "|", StorageOptions(Server, true));
			// Clears the table through a fresh connection so that articles from earlier tests do
			// not change the counts asserted. This relies on the KB database having been created
			// by the OK step just above.
			new DB(Server).RunScript("delete from kb..kb_items");
		}

		// Storage Options with Database chosen: the server is applied, then OK; returns what the
		// form tells the user after each
		private string StorageOptions(string server, bool apply)
		{
			OptionsForm options = Track(new OptionsForm(true, KbFile));
			options.Owner = opener;
			// The label object is kept so that its text can be read both after the check click and
			// after OK.
			Label message = Field<Label>(options, "MsgLabel");
			Field<RadioButton>(options, "DatabaseRadioButton").Checked = true;
			Field<TextBox>(options, "serverTextBox").Text = server;
			string told = "";
			if (apply)
			{
				Click(options, "checkServerButton_Click");
				// If the check click left an error in MsgLabel, that error is returned; otherwise
				// the success text is read from UsingSQLLabel.
				told = message.Text != "" ? message.Text : Field<Label>(options, "UsingSQLLabel").Text;
			}
			Click(options, "OkButton_Click");
			// The part after '|' is MsgLabel after OK, which is empty when OK succeeds; with apply
			// false, told stays "", giving for example "|SQL server name is not valid".
			return told + "|" + message.Text;
		}

		private string AddArticle(string issue, string response, string category, string subCategory)
		{
			AddForm add = Track(new AddForm("MainForm", 0, 461, 0, 624, false, Server));
			add.Show();
			Field<TextBox>(add, "IssueTextBox").Text = issue;
			Field<TextBox>(add, "DetailsTextBox").Text = response;
			Field<TextBox>(add, "NewCategoryTextBox").Text = category;
			Field<TextBox>(add, "SubCategoryTextBox").Text = subCategory;
			// Returns MsgLabel after the save, for example "Article added", or the prompt shown
			// when no category is given.
			Click(add, "SaveButton_Click");
			return Field<Label>(add, "MsgLabel").Text;
		}

		private SearchForm Search(string words, string category)
		{
			SearchForm search = Track(new SearchForm("MainForm", 0, 461, 0, 624, false, Server));
			search.Owner = opener;
			search.Show();
			Field<TextBox>(search, "SearchTextBox").Text = words;
			Field<ComboBox>(search, "CategoryComboBox").SelectedItem = category;
			// Runs the search directly rather than through a button, so a test can change further
			// filters on the same form and call SearchCriteria again.
			Call(search, "SearchCriteria");
			return search;
		}

		private static DataTable Results(SearchForm search)
		{
			// The first table of the form's ds DataSet holds the rows of the last search.
			return Field<DataSet>(search, "ds").Tables[0];
		}

		private static DataTable Items()
		{
			// The columns are listed in this order because tests compare whole ItemArray values
			// against it.
			return new DB(Server).RunQuery("select title, response, category, subcategory from kb..kb_items");
		}

		private static DataTable Item(string title)
		{
			// The title goes in as a parameter, so titles containing quotes need no escaping.
			return new DB(Server).RunQuery("select title, response, category, subcategory from kb..kb_items where title = @title",
				new System.Data.SqlClient.SqlParameter("@title", title));
		}

		[Fact]
		public void StorageOptionsStoresTheServerAndCreatesTheDatabase()
		{
			// After the constructor chose database mode, the first stored setting is false and the
			// second is the server name.
			ArrayList settings = new Config().GetVariables();
			Assert.Equal(false, settings[0]);
			Assert.Equal(Server, settings[1]);

			DB db = new DB(Server);
			Assert.Contains("KB", ToArray(db.GetDatabases()));
			db.RunScript("use KB");
			ArrayList tables = db.GetTables();
			Assert.Contains("kb_items", ToArray(tables));
			Assert.Contains("kb_users", ToArray(tables));
		}

		[Fact]
		public void StorageOptionsRefusesAServerThatIsNotThere()
		{
			// Port 1 is not found by the check, and OK then refuses the name; the third assert
			// shows that the stored server did not change.
			Assert.Equal("SQL Server not found|SQL server name is not valid", StorageOptions("localhost,1", true));
			// Without the check step, OK refuses even a reachable server, because it was never
			// applied.
			Assert.Equal("|SQL server name is not valid", StorageOptions(Server, false));
			Assert.Equal(Server, new Config().GetVariables()[1]);

			// the server is found, then cannot be reached when OK creates the database
			UseLocalFile();
			OptionsForm options = Track(new OptionsForm(true, KbFile));
			options.Owner = opener;
			Field<RadioButton>(options, "DatabaseRadioButton").Checked = true;
			// Sets the private SQLServerName field directly, skipping the check, so OK itself must
			// meet the unreachable server when it creates the database.
			typeof(OptionsForm).GetField("SQLServerName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(options, "localhost,1");
			Click(options, "OkButton_Click");
			// OK has to show an error, leave the form open and keep the local file as the setting.
			Assert.NotEqual("", Field<Label>(options, "MsgLabel").Text);
			Assert.False(options.IsDisposed);
			Assert.Equal(KbFile, new Config().GetVariables()[1]);
		}

		[Fact]
		public void AddInsertsTheArticle()
		{
			Assert.Equal("Article added", AddArticle("Paper jam", "Open tray 2", "printers", "laser"));
			// An article with no category is refused with this prompt, so only the first article
			// is stored, as the row count of 1 confirms.
			Assert.Equal("Enter New section name or Select an Area", AddArticle("Toner low", "", "", ""));

			DataTable items = Items();
			Assert.Equal(1, items.Rows.Count);
			Assert.Equal(new object[] { "Paper jam", "Open tray 2", "printers", "laser" }, items.Rows[0].ItemArray);
		}

		[Fact]
		public void SearchFiltersOnWordsDatesCategoryAndSubcategory()
		{
			AddArticle("Paper jam", "Open tray 2", "printers", "laser");
			AddArticle("Paper jam", "Open the lid", "printers", "inkjet");
			AddArticle("Screen dark", "Check the cable", "monitors", "");

			// " All..." is the entry for every category; "jam" matches only the two Paper jam
			// articles, not Screen dark.
			SearchForm search = Search("jam", " All...");
			Assert.Equal("2 articles found", Field<Label>(search, "EntryNumber").Text);
			// Checks that the id column arrives typed as int, not as a wider number or text.
			Assert.IsType<int>(Results(search).Rows[0]["id"]);

			// With no words and a range from yesterday to tomorrow, all three articles are found,
			// since they were saved moments ago.
			Field<CheckBox>(search, "dateCheckBox").Checked = true;
			Field<DateTimePicker>(search, "dateTimePicker1").Value = DateTime.Now.AddDays(-1);
			Field<DateTimePicker>(search, "dateTimePicker2").Value = DateTime.Now.AddDays(1);
			Field<TextBox>(search, "SearchTextBox").Text = "";
			Call(search, "SearchCriteria");
			Assert.Equal("3 articles found", Field<Label>(search, "EntryNumber").Text);
			// Ending the range at now still gives 3, so articles saved earlier that day stay
			// inside it.
			Field<DateTimePicker>(search, "dateTimePicker2").Value = DateTime.Now;
			Call(search, "SearchCriteria");
			Assert.Equal("3 articles found", Field<Label>(search, "EntryNumber").Text);
			// A range ending yesterday excludes all three; the form then reports through MsgLabel
			// instead of EntryNumber.
			Field<DateTimePicker>(search, "dateTimePicker1").Value = DateTime.Now.AddDays(-7);
			Field<DateTimePicker>(search, "dateTimePicker2").Value = DateTime.Now.AddDays(-1);
			Call(search, "SearchCriteria");
			Assert.Equal("No results found", Field<Label>(search, "MsgLabel").Text);

			// A new search by category alone finds both printers articles; choosing inkjet as
			// subcategory then leaves just the one with "Open the lid".
			search = Search("", "printers");
			Assert.Equal("2 articles found", Field<Label>(search, "EntryNumber").Text);
			Field<ComboBox>(search, "SubCategoryComboBox").SelectedItem = "inkjet";
			Call(search, "SearchCriteria");
			Assert.Equal("Open the lid", Results(search).Rows[0]["Response"]);
			Assert.Equal(1, Results(search).Rows.Count);
		}

		[Fact]
		public void DetailsUpdateAndDeleteTheArticle()
		{
			AddArticle("Paper jam", "Open tray 2", "printers", "laser");
			AddArticle("Screen dark", "Check the cable", "monitors", "");
			SearchForm search = Search("", " All...");
			// Selecting a grid cell opens the detail form, which the test reaches as the search
			// form's first owned form.
			Field<DataGrid>(search, "dataGrid").CurrentCell = new DataGridCell(0, 0);
			ItemDetailForm detail = (ItemDetailForm)search.OwnedForms[0];
			Assert.Equal("Paper jam", Field<TextBox>(detail, "IssueTextBox").Text);
			// Next moves from the first row, Paper jam, to Screen dark.
			Click(detail, "NextButton_Click");
			Assert.Equal("Screen dark", Field<TextBox>(detail, "IssueTextBox").Text);

			Field<TextBox>(detail, "DetailsTextBox").Text = "Check the power cable";
			Field<TextBox>(detail, "CategoryTextBox").Text = "displays";
			Click(detail, "UpdateButton_Click");
			// The Activated handler is called by hand to reload the results after the detail form
			// changed the database; row 1 is the edited article.
			Call(search, "SearchForm_Activated", null, EventArgs.Empty);
			Assert.Equal("Check the power cable", Results(search).Rows[1]["Response"]);
			// Reads the table directly, so the category change is confirmed as saved and not only
			// shown.
			Assert.Equal("displays", Item("Screen dark").Rows[0]["category"]);

			Click(detail, "DeleteButton_Click");
			Call(search, "SearchForm_Activated", null, EventArgs.Empty);
			// One of the two articles is left after the delete; "1 articles found" is the form's
			// own wording.
			Assert.Equal("1 articles found", Field<Label>(search, "EntryNumber").Text);
			Assert.Equal(0, Item("Screen dark").Rows.Count);
		}

		[Fact]
		public void DeleteCategoryRemovesItsArticles()
		{
			AddArticle("Paper jam", "", "printers", "laser");
			AddArticle("Screen dark", "", "monitors", "");
			DeleteCategoryForm delete = Track(new DeleteCategoryForm(0, 461, 0, 624, false, Server));
			delete.Show();

			Field<ListBox>(delete, "CategoryListBox").SelectedItem = "printers";
			Click(delete, "DeleteButton_Click");

			// The list is checked on the open form, then in the table, then on a new form built
			// without arguments, which must also list only monitors.
			Assert.Equal(new string[] { "monitors" }, ToArray(Field<ListBox>(delete, "CategoryListBox").Items));
			Assert.Equal(1, Items().Rows.Count);
			Assert.Equal(new string[] { "monitors" }, ToArray(Field<ListBox>(Track(new DeleteCategoryForm()), "CategoryListBox").Items));
		}

		[Fact]
		public void PrintDetailsWritesTheWholeArticles()
		{
			// A long response, so the details file must hold it in full.
			AddArticle("Paper jam", "Open tray 2 and pull the sheet out slowly, then close it again", "printers", "");
			SearchForm search = Search("jam", " All...");
			PrintForm print = Track(new PrintForm(Field<DataSet>(search, "ds")));
			Field<RadioButton>(print, "DetailsRadioButton").Checked = true;
			Field<CheckBox>(print, "WriteToFileBox").Checked = true;
			Field<TextBox>(print, "FileNameTextBox").Text = Folder + "\\details.txt";

			Click(print, "PrintButton_Click");

			// Each article is written as an Issue line and a Response line, followed by a blank
			// line.
			Assert.Equal("Issue: Paper jam\nResponse: Open tray 2 and pull the sheet out slowly, then close it again\n\n",
				File.ReadAllText(Path.Combine(Folder, "details.txt")));
		}

		[Fact]
		public void ExchangeCopiesTheArticlesFoundFromTheLocalFileToTheDatabase()
		{
			string local = Path.Combine(Folder, "local");
			Directory.CreateDirectory(local);
			SearchForm exchange = Track(new SearchForm(local + "\\infoBox.xml", true, 0, 461, 0, 624));
			exchange.Show();
			Field<TextBox>(exchange, "SearchTextBox").Text = "storage options";

			// Search fills the results, and Exchange copies what was found.
			Click(exchange, "SearchButton_Click");
			Click(exchange, "ExchangeButton_Click");

			DataTable items = Items();
			// The search for "storage options" must find exactly these two articles in the local
			// file, and both land in kb_items in this order.
			Assert.Equal(2, items.Rows.Count);
			Assert.Equal("Change where data is stored", items.Rows[0]["title"]);
			Assert.Equal("Stored data in a SQL database", items.Rows[1]["title"]);
			Assert.Equal("help", items.Rows[1]["category"]);
		}

		[Fact]
		public void ExchangeCopiesTheArticlesFoundFromTheDatabaseToALocalFile()
		{
			AddArticle("Paper jam", "Open tray 2", "printers", "laser");
			AddArticle("Screen dark", "Check the cable", "monitors", "");
			string local = Path.Combine(Folder, "local");
			Directory.CreateDirectory(local);
			// With false, the same form copies from the database into the file.
			SearchForm exchange = Track(new SearchForm(local + "\\infoBox.xml", false, 0, 461, 0, 624));
			exchange.Show();
			// The category list comes from the database, sorted after " All...": printers was
			// added before monitors but is listed after it.
			Assert.Equal(new string[] { " All...", "monitors", "printers" }, ToArray(Field<ComboBox>(exchange, "CategoryComboBox").Items));
			Field<TextBox>(exchange, "SearchTextBox").Text = "jam";

			Click(exchange, "SearchButton_Click");
			Click(exchange, "ExchangeButton_Click");

			// Reads the file back filtered to printers; only Paper jam matched "jam", so it is the
			// only row expected.
			DataTable found = new xmlInterface(local).GetSearchDS("", 0, "", "", "printers", "", local + "\\infoBox.xml").Tables["xmlDT"];
			Assert.Equal(1, found.Rows.Count);
			Assert.Equal("Paper jam", found.Rows[0]["Issue"]);
			Assert.Equal("Open tray 2", found.Rows[0]["Response"]);
		}

		[Fact]
		public void StoredProceduresRunWithTheArgumentsOfTheirDeclaration()
		{
			DB db = new DB();
			db.RunScript("use KB");
			foreach (string procedure in new string[] { "add_article", "find_articles", "count_articles", "add_full_article" })
				db.RunScript("if exists (select * from sysobjects where name = '" + procedure + "') drop procedure " + procedure);
			db.RunScript("create procedure add_article @title nvarchar(500), @category nvarchar(300) as " +
				"insert into kb_items (title, category, dateModified) values (@title, @category, GetDate())");
			db.RunScript("create procedure find_articles @category nvarchar(300) as select title from kb_items where category = @category");

			ArrayList arguments = db.GetSprocArguments("add_article");
			// Each argument is listed as its name followed by a type number; both nvarchar
			// arguments give 231, the system type id of nvarchar.
			Assert.Equal(new string[] { "@title", "231", "@category", "231" }, ToArray(arguments));
			// The call string holds the procedure name, then one word per argument in declared
			// order; 1 is the single row inserted.
			Assert.Equal(1, db.RunSproc("add_article Toner printers"));
			Assert.Equal("Toner", db.BindSproc("find_articles printers").Rows[0]["title"]);
			Assert.Equal("1", db.RunScalarQuery("select count(*) from kb_items"));
			// An insert into an unknown column must surface as a SqlException rather than pass
			// silently.
			Assert.Throws<System.Data.SqlClient.SqlException>(() => db.RunScript("insert into kb_items (no_such_column) values (1)"));

			db.RunScript("create procedure count_articles as select count(*) 'articles' from kb_items");
			db.RunScript("create procedure add_full_article @title nvarchar(500), @response nvarchar(2048), @keywords nvarchar(300), " +
				"@reference nvarchar(300), @category nvarchar(300) as insert into kb_items (title, response, keywords, reference, category, dateModified) " +
				"values (@title, @response, @keywords, @reference, @category, GetDate())");
			// Five words fill the five arguments in order, so response, keywords, reference and
			// category read back as "Open", "toner", "manual" and "printers".
			Assert.Equal(1, db.RunSproc("add_full_article Jam Open toner manual printers"));
			Assert.Equal(new object[] { "Open", "toner", "manual", "printers" },
				db.RunQuery("select response, keywords, reference, category from kb_items where title = 'Jam'").Rows[0].ItemArray);
			// Convert is used because the count column's numeric type is not pinned down here.
			Assert.Equal(2, Convert.ToInt32(db.BindSproc("count_articles").Rows[0]["articles"]));
			Assert.Contains("KB", ToArray(db.GetDatabases(Server)));
		}

		private static string[] ToArray(ICollection items)
		{
			// Turns any collection, whether an ArrayList or ListBox or ComboBox items, into
			// strings via ToString, so that Assert.Equal and Contains compare text.
			string[] strings = new string[items.Count];
			int i = 0;
			foreach (object item in items)
				strings[i++] = item.ToString();
			return strings;
		}
	}
}

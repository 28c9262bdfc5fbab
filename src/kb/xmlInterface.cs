/*
 * Stores knowledge-base articles in an XML file whose root "information" holds "section" elements,
 * optional "subcategory" elements inside them, and "item" elements carrying an id attribute and
 * Question, answer, keywords, date and reference children. The constructors make sure the folder
 * and file exist, and a new file is seeded with help articles through WriteXmlDomHome2. Readers
 * either stream the file with XmlTextReader or load it into an XmlDocument. Write and delete
 * methods load, change and save the whole file on each call, so no document is held between calls.
 * Search results go into the shared dt/ds pair, which only EmptyDataSet clears, while other
 * queries build and return fresh DataSets; many methods assume the name or id is an element's
 * first attribute and that item children keep their written order.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using System.Collections;
using System.IO;

namespace kb
{
    public class xmlInterface
	{
		/// <summary>
		/// Full path of the file this instance was built for; ConvertDataSets reads it.
		/// </summary>
		string xmlName;
		/// <summary>
		/// Results table that GetSearchDS appends to by position (0 Issue, 1 Response, 2 section, 3
		/// date, 4 id, 5 ViewDetails); its rows stay across searches until EmptyDataSet clears
		/// them.
		/// </summary>
		DataTable dt;
        /// <summary>
        /// Owner of dt; GetSearchDS returns this same object, so the caller and the instance share
        /// it.
        /// </summary>
        System.Data.DataSet ds;
        /// <summary>
        /// Handed to the DB constructor in SendDataSetToDatabase.
        /// </summary>
        private string configFileName;
		
		/// <summary>
		/// Gets the file path from entry 1 of the config list, creating the folder and a seeded
		/// file if they are missing, then builds the results table. The column order here must
		/// match the positional writes dr[0] to dr[5] in GetSearchDS.
		/// </summary>
		public xmlInterface()
		{
            ds = new DataSet("xmlds");

            xmlName = CreateXmlFileAndPath();
			
			dt = ds.Tables.Add("xmlDT");
			dt.Columns.Add("Issue", System.Type.GetType("System.String"));
			dt.Columns.Add("Response", System.Type.GetType("System.String"));
			dt.Columns.Add("section", System.Type.GetType("System.String"));
			dt.Columns.Add("date", System.Type.GetType("System.DateTime"));
			dt.Columns.Add("id", System.Type.GetType("System.String"));
            dt.Columns.Add("ViewDetails", System.Type.GetType("System.String"));

        }

        /// <summary>
        /// Creates the folder and a seeded infoBox.xml before anything else, so the file exists
        /// when xmlName is set; the table is built the same way as in the default constructor.
        /// </summary>
        public xmlInterface(string filename)
        {
            ds = new DataSet("xmlds");
            CreateNewXmlFile(filename);
            // filename is the folder; the instance's file is infoBox.xml inside it
            xmlName = filename + "\\infoBox.xml";

            dt = ds.Tables.Add("xmlDT");
            dt.Columns.Add("Issue", System.Type.GetType("System.String"));
            dt.Columns.Add("Response", System.Type.GetType("System.String"));
            dt.Columns.Add("section", System.Type.GetType("System.String"));
            dt.Columns.Add("date", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("id", System.Type.GetType("System.String"));
            dt.Columns.Add("ViewDetails", System.Type.GetType("System.String"));
        }

		~xmlInterface ()
		{
			
		}

        // this method creates the root folder and xml file when needed
        public string CreateXmlFileAndPath()
        {
            string folderName;
            string xmlFullName;
            KBWindowsApp.Config configFile = new KBWindowsApp.Config();
            ArrayList strVal = new ArrayList();

            strVal = configFile.GetVariables();
            xmlFullName = strVal[1].ToString();

            // The folder is everything before the last "\infoBox", e.g. C:\kb\infoBox.xml gives
            // C:\kb. A path without "\infoBox" makes LastIndexOf return -1 and Substring throw.
            folderName = xmlFullName.Substring(0,xmlFullName.LastIndexOf("\\infoBox"));


            DirectoryInfo di = new DirectoryInfo(folderName);

            // An existing file is never rewritten: only a missing folder or a missing file leads
            // to CreateXmlFile, which would otherwise replace the file with the seed content.
            if (!(di.Exists))
            {
                di.Create();
                // CreateContent() method writes initial data to be displayed when first open program
                CreateXmlFile( xmlFullName);
            }
            else
            {
                bool exists = System.IO.File.Exists(xmlFullName);
                if (exists != true)
                    CreateXmlFile(xmlFullName);
            }

            // The path is returned whether or not anything was created, so reInsertNode and
            // SendDataSetToDatabase call this just to obtain it.
            return xmlFullName;
        }


        /// <summary>
        /// Same folder-then-file logic as CreateXmlFileAndPath, but for a folder given by the
        /// caller and the fixed name infoBox.xml joined with a backslash; e.g. D:\notes gives
        /// D:\notes\infoBox.xml.
        /// </summary>
        public void CreateNewXmlFile(string filePath)
        {
            string fn = "infoBox.xml";
            DirectoryInfo di = new DirectoryInfo(filePath);

            if (!(di.Exists))
            {
                di.Create();
                CreateXmlFile(filePath + "\\" + fn);
            }
            else
            {
                bool exists = System.IO.File.Exists(filePath + "\\" + fn);
                if (exists != true)
                    CreateXmlFile(filePath + "\\" + fn);
            }
        }

        /// <summary>
        /// Clears the rows GetSearchDS has gathered in dt and disposes dt and ds, swallowing any
        /// exception. The fields are not reassigned, so they still refer to the same objects
        /// afterwards.
        /// </summary>
        public void EmptyDataSet()
        {
            try
            {
                DataRowCollection dtRow = dt.Rows;
                dt.AcceptChanges();
                dtRow.Clear();
                dt.Dispose();
                ds.Dispose();
            }
            catch{}
        }

        /// <summary>
        /// Overwrites fileName with an XML declaration marked standalone and an empty information
        /// root, then fills it with help articles. The two creators above call it only when the
        /// file is missing.
        /// </summary>
        public void CreateXmlFile(string fileName)
        {
            XmlTextWriter xmlTextWriterFile = new XmlTextWriter(fileName, null);
            xmlTextWriterFile.Formatting = Formatting.Indented;
            xmlTextWriterFile.WriteStartDocument(true);
            xmlTextWriterFile.WriteStartElement("information");
            xmlTextWriterFile.WriteEndElement();
            xmlTextWriterFile.WriteEndDocument();
            // Closing the writer flushes the file to disk before CreateContent loads it again
            // through XmlDocument.
            xmlTextWriterFile.Close();

            CreateContent(fileName);
        }


        /// <summary>
        /// Seeds six help items through WriteXmlDomHome2, whose parameter order is question,
        /// answer, keywords, section, reference, subsection, so "help" fills both keywords and
        /// section. In an empty file the first call creates the help section with id 2
        /// (GetLargestItemId starts at 1), and the next two add ids 3 and 4. The first Options call
        /// finds no such subcategory and creates one holding id 5; the last two append ids 6 and 7
        /// to it. Each call loads and saves the file.
        /// </summary>
        private void CreateContent(string fileName)
        {
            string helpFolder = "help";
            string helpFile = "help";
            string subsection = "";
            string reference = "";
            
            WriteXmlDomHome2(fileName,"How to add articles","From the main window, click Add Articles. Issue field & Category are required. Other fields are optional. When learning a new issue, you can leave the Details for a later time", helpFolder, helpFile, reference, subsection);
            WriteXmlDomHome2(fileName, "How to edit articles", "Search for article, drill into details, then click Update", helpFolder, helpFile, reference, subsection);
            WriteXmlDomHome2(fileName, "How to view articles details", "Search on criteria. When the Results page displays, click into (View Details)", helpFolder, helpFile, reference, subsection);
            
            subsection = "Options";
            WriteXmlDomHome2(fileName, "Change where data is stored", "From the main window, click Tools / Storage Options.  If using file storage select 'Local File', enter a folder location (the name of the file is not needed here) Hit OK", helpFolder, helpFile, reference, subsection);
            WriteXmlDomHome2(fileName, "Stored data in a SQL database", "From the main window, click Tools / Storage Options.  select 'Database' / Server Name / Apply Server / Hit OK", helpFolder, helpFile, reference, subsection);
            WriteXmlDomHome2(fileName, "Combine two sets of data", "To merge two sets of data, from the main window, click Tools / Merge Files. enter the source and destination files. The destination file is the one that will be added to. You can select a date range if needed. / Click Merge", helpFolder, helpFile, reference, subsection);
        }

        /// <summary>
        /// Streams the file and returns the first attribute value of every section start tag at any
        /// depth, in document order. End tags have no attributes, so each section counts once. A
        /// read error stops the scan and the names found so far are returned.
        /// </summary>
        public ArrayList GetXmlSections(string strFileName)
        {
            string strSection;
            ArrayList sections = new ArrayList();

            XmlTextReader reader = new XmlTextReader(strFileName);
            // With a null resolver the reader fetches no external DTD or entity.
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.None;
            try
            {
                while (reader.Read())
                {
                    if (reader.Name == "section")
                    {
                        if (reader.HasAttributes)
                        {
                            reader.MoveToAttribute(0);
                            strSection = reader.Value;
                            sections.Add(strSection);
                        }
                    }
                }		
            }
            catch 
            {
            }
            finally
            {
                reader.Close();
                reader = null;
            }

            return sections;
        }

        /// <summary>
        /// Returns a two-column table in document order: a row with only category for each section
        /// and a row with only subcategory for each subcategory, so a subcategory belongs to the
        /// nearest category row above it. An empty subcategory name still adds a row, with
        /// subcategory left DBNull.
        /// </summary>
        public DataTable GetXmlSectionsSubSections(string strFileName)
        {
            string strSection;
            string strSubSection;
            DataTable dt = new DataTable();
            dt.Columns.Add("category", System.Type.GetType("System.String"));
            dt.Columns.Add("subcategory", System.Type.GetType("System.String"));
            DataRow dr = dt.NewRow();

            XmlTextReader reader = new XmlTextReader(strFileName);
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.None;

            try
            {
                while (reader.Read())
                {
                    if (reader.Name == "section" && reader.NodeType != XmlNodeType.EndElement)
                    {
                        if (reader.HasAttributes)
                        {
                            reader.MoveToAttribute(0);
                            strSection = reader.Value;
                            dr[0] = strSection;
                            dt.Rows.Add(dr);
                            dr = dt.NewRow();
                        }
                    }
                    if (reader.Name == "subcategory" && reader.NodeType != XmlNodeType.EndElement)
                    {
                        // A subcategory without attributes makes MoveToAttribute(0) throw; the
                        // empty catch then ends the scan and the rows collected so far are
                        // returned.
                        reader.MoveToAttribute(0);
                        strSubSection = reader.Value;
                        if (strSubSection != "")
                            dr[1] = strSubSection;

                        dt.Rows.Add(dr);
                        dr = dt.NewRow();
                    }
                }		
            }
            catch 
            {
            }
            finally
            {
                reader.Close();
                reader = null;
            }
            return dt;
        }

		/// <summary>
		/// Loads the whole document and returns one row per item of the named section, including
		/// items inside its subcategories. The filter turns on at the section start tag whose first
		/// attribute equals strTargetSection and turns off at the next section node, start or end.
		/// Load and date-parse errors reach the caller, and the reader is still closed.
		/// </summary>
		public DataSet GetSectionFromXml(string strFileName, string strTargetSection)
		{
			XmlDocument myDoc = new XmlDocument();
			myDoc.XmlResolver = null;
			myDoc.Load(strFileName);
			XmlNodeReader xmlReader = null;
			string strNodeName;
			string strNodeValue;
            string strSection;
            ArrayList attributes = new ArrayList();
            DataSet dsXmlDataSet = new DataSet("xmlds");

            DataTable dtLocal = dsXmlDataSet.Tables.Add("xmlDT");
            bool IsSection = false;

			strSection = "";

			dtLocal.Columns.Add("issue", System.Type.GetType("System.String"));
			dtLocal.Columns.Add("response", System.Type.GetType("System.String"));
			dtLocal.Columns.Add("section", System.Type.GetType("System.String"));
			dtLocal.Columns.Add("last modified", System.Type.GetType("System.DateTime"));
			dtLocal.Columns.Add("id", System.Type.GetType("System.String"));
			DataRow dr  = dtLocal.NewRow();
            try 
            {
                xmlReader = new XmlNodeReader(myDoc);
                while(xmlReader.Read())
                {
                    if (xmlReader.Name == "section")
                    {
                        if (xmlReader.HasAttributes)
                            xmlReader.MoveToAttribute(0);

                        // After MoveToAttribute the reader is on the name attribute, so Value is
                        // the section name; on an end tag Value is empty and the flag turns off.
                        if (xmlReader.Value == strTargetSection)
                        {
                            IsSection = true;
                            strSection = xmlReader.Value;
                            dr[2] = strSection;
                        }
                        else
                            IsSection = false;
                    }
                    
                    if (IsSection == true)
                    {
                        switch (xmlReader.Name)
                        {
                            case "section":
                                if (xmlReader.HasAttributes)
                                {
                                    xmlReader.MoveToAttribute(0);
                                    strSection = xmlReader.Value;
                                    dr[3] = strSection;
                                }
                                break;
                            case "item":
                                strNodeName = xmlReader.Name;
                                if (xmlReader.HasAttributes)
                                {
                                    xmlReader.MoveToAttribute(0);
                                    strNodeName = xmlReader.Name;
                                    strNodeValue = xmlReader.Value;
                                    dr[4] = strNodeValue;
                                    dr[2] = strSection;
                                }
                                // A row is committed only on the item end tag, once Question,
                                // answer and date have filled it; on the start tag the reader sits
                                // on the id attribute, which is not an EndElement.
                                if (xmlReader.NodeType == XmlNodeType.EndElement)
                                {
                                    dtLocal.Rows.Add(dr);
                                    dr = dtLocal.NewRow();
                                }
                                break; 
                            case "Question":
                                strNodeName = xmlReader.Name;
                                strNodeValue = xmlReader.ReadString();
                                dr[0] = strNodeValue;
                                break;
                            case "answer":
                                strNodeName = xmlReader.Name;
                                strNodeValue = xmlReader.ReadString();
                                dr[1] = strNodeValue;
                                break;
                            case "date":
                                strNodeName = xmlReader.Name;
                                strNodeValue = xmlReader.ReadString();
                                // Dates written with DateTime.Now.ToString() are parsed back with
                                // the current culture; a date that does not parse throws out of
                                // the method.
                                dr[3] = Convert.ToDateTime(strNodeValue);
                                break;
                        }
                    }
                }
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }
            
            
            // Adds a second, unnamed empty table; the rows are in the first table, "xmlDT".
            dsXmlDataSet.Tables.Add();
            
			return dsXmlDataSet;
		}

        // returns search criteria found in entire xml file that includes
        // the search criteria entered.
        public DataSet GetSearchDS(string searchString,
                                             int StringLength,
                                             string BeginDate,
                                             string EndDate,
                                             string Category,
                                             string SubCategory,
                                             string configName)
        {
            bool ok ;
            string strTemp = "";
            ArrayList crit = new ArrayList();
            string strCategory;
            string strSubCategory;
            string strIssue;
            string strAnswer;
            string strKeywords;
            string strDate;
            string strReference;
            string strValidate;
            string strSection = "";
            bool boolContinue = false;
            bool boolContinueSub = false;
            bool boolCheckCategory = false;
            bool boolCheckSubCategory = false;
            bool boolValidDate = false;

            strCategory = "";
            strIssue = "";
            strKeywords = "";
            strAnswer = "";
            strDate = "";
            strReference = "";
 
            // The file searched is configName, not xmlName.
            XmlTextReader reader = new XmlTextReader(configName);
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.None;

            // Rows go into the shared dt, so each call appends to earlier results unless
            // EmptyDataSet ran in between.
            DataRow dr = dt.NewRow();
            ArrayList emptyList = new ArrayList();


            // The search words are combined with AND: each one must appear somewhere in the item's
            // combined text.
            crit = CreateCriteria(searchString);
            boolValidDate = ValidateDate(BeginDate, EndDate);
            // An empty value or the exact list entry " All..." (with its leading space) means no
            // category filter.
            if (Category == "" || Category == " All...")
                boolCheckCategory = false;
            else
                boolCheckCategory = true;

            // With no subcategory filter boolContinueSub stays true for the whole scan. With one,
            // it starts false, becomes true only inside a subcategory of that name and turns false
            // again at any subcategory end tag, so items placed directly under a section never
            // match.
            if (SubCategory == "" || SubCategory == " All...")
            {
                boolCheckSubCategory = false;
                boolContinueSub = true;
            }
            else
                boolCheckSubCategory = true;

            try
            {
                while (reader.Read())
                {
                    // boolContinue changes only at section start tags; end tags carry no
                    // attributes and leave it as it was.
                    if (reader.Name == "section")
                    {
                        if (reader.HasAttributes)
                        {
                            reader.MoveToAttribute(0);
                            strCategory = reader.Value;
                            if (boolCheckCategory == true)
                            {
                                if (strCategory == Category)
                                    boolContinue = true;
                                else
                                    boolContinue = false;
                            }
                            else
                                boolContinue = true;
                        }
                    }
                    if (reader.Name == "subcategory" && boolCheckSubCategory == true)
                    {
                        if (reader.HasAttributes)
                        {
                            reader.MoveToAttribute(0);
                            strSubCategory = reader.Value;
                            if (boolCheckSubCategory == true)
                            {
                                if (strSubCategory == SubCategory)
                                    boolContinueSub = true;
                                else
                                    boolContinueSub = false;
                            }
                            else
                                boolContinueSub = true;
                        }
                        else
                            boolContinueSub = false;
                    }

                    // The item is handled on its start tag: its child elements are read one after
                    // another until the next item or an end tag is reached.
                    if (reader.Name == "item" && boolContinue != false && boolContinueSub != false)
                    {
                        if (reader.HasAttributes)
                        {
                            reader.MoveToAttribute(0);
                            strTemp = reader.Value;
                            reader.MoveToElement();

                            reader.Read();
                            while (reader.Name != "item" &&
                                   !(reader.NodeType == XmlNodeType.EndElement))
                            {

                                strValidate = reader.Name;
                                strValidate = strValidate.ToLower();
                                switch (strValidate)
                                {
                                    case "question":
                                        reader.Read();
                                        strIssue = reader.ReadString();
                                        break;
                                    case "answer":
                                        reader.Read();
                                        strAnswer = reader.ReadString();
                                        break;
                                    case "keywords":
                                        strKeywords = reader.ReadString();
                                        break;
                                    case "date":
                                        strDate = reader.ReadString();
                                        break;
                                    case "reference":
                                        reader.Read();
                                        strReference = reader.ReadString();
                                        break;
                                    default:
                                        break;
                                }
                                reader.Read();
                            }
                        }
                        // An item without a date gets 1/1/1900, so it still parses and passes a
                        // date filter only when the range includes that day.
                        if (strDate == "")
                            strDate = "1/1/1900";

                        // Category, issue, answer, keywords, date and reference are joined with
                        // spaces; e.g. the search "printer driver" matches only when both
                        // "printer" and "driver" occur here, in any case and order, even in
                        // different fields.
                        string strCriteria = strCategory + " "+ strIssue + " " + strAnswer + " " + strKeywords +
                            " " + strDate + " " + strReference;
                      
                        ok = true;
                        if (boolValidDate == true)
                        {
                            // Both ends are exclusive and compared as full date-times; the end day
                            // is taken whole, up to midnight of the day after it. Dates are parsed
                            // with the current culture, the same way DateTime.Now.ToString() wrote
                            // them.
                            if (Convert.ToDateTime(strDate) > Convert.ToDateTime(BeginDate) && Convert.ToDateTime(strDate) < Convert.ToDateTime(EndDate).AddDays(1))
                                ok = true;
                            else
                                ok = false;
                        }

                        if (ok == true)
                        {
                            for (int i=0; i< crit.Count; i++)
                            {
                                // An empty word, from an empty search or from doubled spaces, is
                                // found by IndexOf at position 0 and so matches every item.
                                if (strCriteria.ToLower().IndexOf(crit[i].ToString().ToLower())<0)
                                {
                                    ok = false;
                                    break;
                                }
                            }
                        }

                        if (ok == true)
                        {
                            dr[0] = strIssue;
                            // StringLength 0 means no limit; e.g. StringLength 20 with a
                            // 50-character answer gives the first 20 characters plus "...".
                            if (StringLength != 0 && strAnswer.Length > StringLength)
                                dr[1] = strAnswer.Substring(0, StringLength) + "...";
                            else
                                dr[1] = strAnswer;
                            dr[2] = strCategory;
                            dr[3] = Convert.ToDateTime(strDate);
                            dr[4] = strTemp;
                            dr[5] = "(View Details) ";
                            dt.Rows.Add(dr);
                            dr = dt.NewRow();
                        }

                        // Per-item fields are reset so values from one item cannot carry into the
                        // next; strCategory is kept because it belongs to the current section.
                        strIssue = "";
                        strAnswer = "";
                        strKeywords = "";
                        strDate = "";
                        strReference = "";
                        
                    }
                }		
            }
            catch (System.Exception ex)
            {
                // A read or conversion error ends the scan; the message goes to the console and
                // the rows already added are still returned.
                Console.WriteLine(ex.Message.ToString());
            }
            finally
            {
                reader.Close();
                reader = null;
            }

            // Each call adds another empty unnamed table to the shared ds; the results stay in
            // "xmlDT".
            ds.Tables.Add();
            return ds;
        }

        public ArrayList CreateCriteria(string str)
        {
           
            ArrayList s = new ArrayList();
            int cnt, i;
            string[] words = null;

            string strDelim = " ";
            char[] splitter = strDelim.ToCharArray();
            // Splits on single spaces into at most 10 parts, the tenth keeping the rest of the
            // string; e.g. eleven words give nine single words and then "j k". Split returns at
            // least one element, so an empty string gives one empty criterion; a null string
            // throws.
            words = str.Split(splitter, 10);
            cnt = words.Length;
            if (cnt > 0)
            { 
                for (i = 0; i < cnt; i++)
                {
                    s.Add(words[i]);
                }
            }
            else
                s[0] = " ";

            return s;

        }

		/// <summary>
		/// Uses the same section filter and row commit on the item end tag as GetSectionFromXml,
		/// but returns only issue, response and id. Keywords, reference and date are read and
		/// dropped. Errors reach the caller, and a second empty table is added before returning.
		/// </summary>
		public DataSet MinimalDisplay(string strFileName, string strTargetSection)
		{
			XmlDocument myDoc = new XmlDocument();
			myDoc.XmlResolver = null;
			myDoc.Load(strFileName);
			XmlNodeReader xmlReader = null;
			string strNodeName;
			string strNodeValue;
			string strSection;
            ArrayList attributes = new ArrayList();
            DataSet dsXmlDataSet = new DataSet("xmlds");
			DataTable dtLocal = dsXmlDataSet.Tables.Add("xmlDT");
			bool IsSection = false;

			strSection = "";

			dtLocal.Columns.Add("issue", System.Type.GetType("System.String"));
			dtLocal.Columns.Add("response", System.Type.GetType("System.String"));
			dtLocal.Columns.Add("id", System.Type.GetType("System.String"));
			DataRow dr  = dtLocal.NewRow();
			try 
			{
				xmlReader = new XmlNodeReader(myDoc);
				while(xmlReader.Read())
				{
					if (xmlReader.Name == "section")
					{
						if (xmlReader.HasAttributes)
						{
							xmlReader.MoveToAttribute(0);
						}
						if (xmlReader.Value == strTargetSection)
						{
							IsSection = true;
							strSection = xmlReader.Value;
						}
						else
							IsSection = false;
					}
					if (IsSection == true)
					{
						switch (xmlReader.Name)
						{
							case "section":
								if (xmlReader.HasAttributes)
								{
									xmlReader.MoveToAttribute(0);
									strSection = xmlReader.Value;
								}
								break;
							case "item":
								strNodeName = xmlReader.Name;
								if (xmlReader.HasAttributes)
								{
									xmlReader.MoveToAttribute(0);
									strNodeName = xmlReader.Name;
									strNodeValue = xmlReader.Value;
									dr[2] = strNodeValue;
								}
								if (xmlReader.NodeType == XmlNodeType.EndElement)
								{
									dtLocal.Rows.Add(dr);
									dr = dtLocal.NewRow();
								}
								break; 
							case "Question":
								strNodeName = xmlReader.Name;
								strNodeValue = xmlReader.ReadString();
								dr[0] = strNodeValue;
								break;
							case "answer":
								strNodeName = xmlReader.Name;
								strNodeValue = xmlReader.ReadString();
								// The response is cut without an ellipsis; e.g. a 40-character
								// answer keeps characters 0 to 24.
								if (strNodeValue.Length > 25)
								{
									dr[1] = strNodeValue.Substring(0, 25);
								}
								else
									dr[1] = strNodeValue;
								break;
							case "keywords":
								strNodeName = xmlReader.Name;
								strNodeValue = xmlReader.ReadString();
								break;
							case "reference":
								strNodeName = xmlReader.Name;
								strNodeValue = xmlReader.ReadString();
								break;
							case "date":
								strNodeName = xmlReader.Name;
								strNodeValue = xmlReader.ReadString();
								break;
						}
					}
				}
			}
			finally
			{
				if (xmlReader != null)
					xmlReader.Close();
			}
			dsXmlDataSet.Tables.Add();
			return dsXmlDataSet;
		}

	    /// <summary>
	    /// Like MinimalDisplay without the section filter: every item in the document, in document
	    /// order, across all sections and subcategories.
	    /// </summary>
	    public DataSet MinimalAllDisplay(string strFileName, string strTargetSection)
        {
            XmlDocument myDoc = new XmlDocument();
            myDoc.XmlResolver = null;
            myDoc.Load(strFileName);
            XmlNodeReader xmlReader = null;
            string strNodeName;
            string strNodeValue;
            string strSection;
            ArrayList attributes = new ArrayList();
            DataSet dsXmlDataSet = new DataSet("xmlds");
            DataTable dtLocal = dsXmlDataSet.Tables.Add("xmlDT");

            strSection = "";

            dtLocal.Columns.Add("issue", System.Type.GetType("System.String"));
            dtLocal.Columns.Add("response", System.Type.GetType("System.String"));
            dtLocal.Columns.Add("id", System.Type.GetType("System.String"));
            DataRow dr = dtLocal.NewRow();

            try
            {
                xmlReader = new XmlNodeReader(myDoc);
                while (xmlReader.Read())
                {
                    switch (xmlReader.Name)
                    {
                        case "section":
                            if (xmlReader.HasAttributes)
                            {
                                xmlReader.MoveToAttribute(0);
                                strSection = xmlReader.Value;
                            }
                            break;
                        case "item":
                            strNodeName = xmlReader.Name;
                            if (xmlReader.HasAttributes)
                            {
                                xmlReader.MoveToAttribute(0);
                                strNodeName = xmlReader.Name;
                                strNodeValue = xmlReader.Value;
                                dr[2] = strNodeValue;
                            }
                            if (xmlReader.NodeType == XmlNodeType.EndElement)
                            {
                                dtLocal.Rows.Add(dr);
                                dr = dtLocal.NewRow();
                            }
                            break;
                        case "Question":
                            strNodeName = xmlReader.Name;
                            strNodeValue = xmlReader.ReadString();
                            dr[0] = strNodeValue;
                            break;
                        case "answer":
                            strNodeName = xmlReader.Name;
                            strNodeValue = xmlReader.ReadString();
                            if (strNodeValue.Length > 25)
                            {
                                dr[1] = strNodeValue.Substring(0, 25);
                            }
                            else
                                dr[1] = strNodeValue;
                            break;
                        case "keywords":
                            strNodeName = xmlReader.Name;
                            strNodeValue = xmlReader.ReadString();
                            break;
                        case "reference":
                            strNodeName = xmlReader.Name;
                            strNodeValue = xmlReader.ReadString();
                            break;
                        case "date":
                            strNodeName = xmlReader.Name;
                            strNodeValue = xmlReader.ReadString();
                            break;
                    }
                }
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }
            dsXmlDataSet.Tables.Add();
            return dsXmlDataSet;
        }
	    
        /// <summary>
        /// Returns the item whose first attribute equals id as a list: section, question, answer,
        /// keywords, date, reference, subcategory. It steps through the children by position, so it
        /// relies on the written order Question, answer, keywords, date, reference. An item that
        /// ends after the answer or after the keywords is padded with empty strings to six entries
        /// and gets no subcategory entry; a full item gives seven. An unknown id gives an empty
        /// list.
        /// </summary>
        public ArrayList GetItemData(string filename, string id)
        {
            ArrayList arrList = new ArrayList();
            string currentSection = "";
            string subCategory="";
            
            
            XmlTextReader reader = new XmlTextReader(filename);
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.None;

            try
            {
                while (reader.Read())
                {
                    if (reader.Name == "section")
                    {
                        if (reader.HasAttributes)
                        {
                            reader.MoveToAttribute(0);
                            currentSection = reader.Value;
                        }
                    }
                    if (reader.Name == "subcategory")
                    {
                        if (reader.HasAttributes)
                        {
                            reader.MoveToAttribute(0);
                            subCategory = reader.Value;
                        }
                        // Cleared at the subcategory end tag, so items after it report no
                        // subcategory.
                        if (reader.NodeType == XmlNodeType.EndElement)
                            subCategory = "";
                    }
                    if (reader.Name == "item")
                    {
                        if (reader.HasAttributes)
                        {
                            reader.MoveToAttribute(0);
                            if (reader.Value == id)
                            {
                                // The break statements below leave the whole scan, so only the
                                // first item with this id is returned.
                                arrList.Add(currentSection);
                                reader.MoveToElement();
                                reader.Read();
                                arrList.Add(reader.ReadString());
                                reader.Read();
                                arrList.Add(reader.ReadString());
                                reader.Read();
                                if (reader.NodeType == XmlNodeType.EndElement)
                                {
                                    arrList.Add("");
                                    arrList.Add("");
                                    arrList.Add("");
                                    break;
                                }
                                arrList.Add(reader.ReadString());
                                reader.Read();
                                if (reader.NodeType == XmlNodeType.EndElement)
                                {
                                    arrList.Add("");
                                    arrList.Add("");
                                    break;
                                }
                                arrList.Add(reader.ReadString());
                                reader.Read();
                                arrList.Add(reader.ReadString());
                                arrList.Add(subCategory);
                                break;
                            }
                        }
                    }
                }		
            }
            catch (System.Exception ex)
            {
                // Errors are printed and the partial list is returned; the reader is closed
                // afterwards in either case.
                Console.WriteLine(ex.Message.ToString());
            }
            reader.Close();
            return arrList;
        }

		/// <summary>
		/// Returns the first attribute text of each section that is a direct child of the root,
		/// unlike GetXmlSections, which matches section tags at any depth.
		/// </summary>
		public ArrayList GetXmlAreas(string strFileName)
		{
			ArrayList attrList = new ArrayList();
			XmlNodeReader xmlReader = null;

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(strFileName);
			xmlReader = new XmlNodeReader(xmlDoc);
			XmlNode xmlRoot = xmlDoc.DocumentElement;
			attrList = LoopThroughSections(xmlRoot);
			return attrList;
		}

		public ArrayList LoopThroughSections(XmlNode root)
		{
			string strAttribute;
			ArrayList attrList = new ArrayList();

			foreach (XmlNode node in root.ChildNodes) 
			{
				strAttribute = node.Name;
				if (strAttribute == "section")
					attrList.Add(node.Attributes.Item(0).InnerText);
			}
			return attrList;
		}

		/// <summary>
		/// Returns the first direct child of root whose first attribute value equals target, or
		/// root itself when none does; the writers detect "not found" by comparing the result's
		/// Name with the root's. Nodes without attributes, text nodes among them, compare as an
		/// empty string, so an empty target can match them.
		/// </summary>
		public XmlNode GetSections(string target, XmlNode root) 
		{
			string t;
			XmlNode retNode = root;
			string name = root.Name;

			foreach (XmlNode node in root.ChildNodes) 
			{
				try 
				{
					t = node.Attributes.Item(0).Value.ToString();
				}
				catch 
				{
					t = "";
				}

				try 
				{
					if (t == target)
					{
						retNode = node;
						break;
					}
				} 
				catch 
				{
					break;
				}
			}

			return retNode;
		}

		/// <summary>
		/// Finds the child of root named by target, then the first of its children whose first
		/// attribute equals subTarget. Returns that child, else the matching section, else root,
		/// and WriteXmlDomHome2 tells the cases apart by Name. Items are children too, so their id
		/// attribute is compared as well.
		/// </summary>
		public XmlNode GetSubSection(string target, string subTarget, XmlNode root) 
		{
			string t;
			XmlNode retNode = root;

			foreach (XmlNode node in root.ChildNodes) 
			{
				try 
				{
					t = node.Attributes.Item(0).Value.ToString();
				}
				catch 
				{
					t = "";
				}

				try 
				{
					if (t == target)
					{
						retNode = node;
						foreach (XmlNode cnode in node.ChildNodes) 
						{
							try
							{
								if (subTarget == cnode.Attributes.Item(0).Value.ToString()) 
								{
									retNode = cnode;
									break;
								}
							}
							catch
							{
							}
						}
					}
				} 
				catch 
				{
					break;
				}
			}
			return retNode;
		}

		
		
		/// <summary>
		/// Scans every item's id attribute and returns the largest, or 1 when there are none, so a
		/// new item gets max+1: ids 2, 7 and 5 give 7 and the next id is 8, and an empty file gives
		/// next id 2. Deleting the highest item lets its id be given out again. Each id must parse
		/// as Int32, or Convert throws out of the method.
		/// </summary>
		public double GetLargestItemId(string strFileName)
		{
			double item;
			item = 1;

			XmlTextReader reader = new XmlTextReader(strFileName);
			reader.XmlResolver = null;
			reader.WhitespaceHandling = WhitespaceHandling.None;

			while (reader.Read())
			{
				if (reader.HasAttributes && reader.Name == "item")
				{
					while (reader.MoveToNextAttribute()) 
					{
						if (reader.Name == "id") 
						{
							if (Convert.ToInt32(reader.Value) > item)
								item = Convert.ToDouble(reader.Value);
						}
					}
				}
			}
			reader.Close();
			return item;
		}

		/// <summary>
		/// Counts id attributes on item elements anywhere in the file, so items without an id are
		/// not counted.
		/// </summary>
		public int GetItemAmount(string strFileName)
		{
			int itemAmount;
			itemAmount = 0;

			XmlTextReader reader = new XmlTextReader(strFileName);
			reader.XmlResolver = null;
			reader.WhitespaceHandling = WhitespaceHandling.None;

			while (reader.Read())
			{
				if (reader.HasAttributes && reader.Name == "item")
				{
					while (reader.MoveToNextAttribute()) 
					{
						if (reader.Name == "id") 
						{
							itemAmount++;	
						}
					}
				}
			}
			reader.Close();
			return itemAmount;
		}

		/// <summary>
		/// Removes the first item with a matching id that sits directly under a section; items
		/// inside subcategories are handled by the three-argument overload. Load and other errors
		/// are swallowed, and the finally saves the document whether or not anything was removed.
		/// </summary>
		public void deleteNode(string filename, string id)
		{
			string nodeid;
            string nodename;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;

			try 
			{
				doc.Load(filename);			
				XmlNodeList nodelist = doc.SelectNodes("/information/section/item");

				foreach(XmlNode node in nodelist)
				{
					try
					{
						nodename = node.Attributes.Item(0).Value; 
						nodeid = node.Attributes["id"].Value;
					}
					catch
					{
						nodeid = " ";
					}
					if (nodeid == id)
					{
						XmlNode deleteNode;
						deleteNode = node;
                   
						XmlNode parent = node.ParentNode;
						if (node != null)
						{
							parent.RemoveChild(node); 
							break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				string exmsg;
				exmsg = ex.Message.ToString();
			}
			finally 
			{
				doc.Save(filename);
			}
		}

		/// <summary>
		/// Removes the first item with a matching id under any subcategory; the subcategory
		/// argument plays no part in finding it. The file is saved, then deleteSubCategory drops
		/// that subcategory name if nothing is left in it. Exceptions are not caught here, but the
		/// finally still runs Save before they propagate.
		/// </summary>
		public void deleteNode(string filename, string subcategory, string id)
		{
			string nodeid;
			string nodename;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;

		      
			try 
			{
				doc.Load(filename);
				XmlNodeList nodelist = doc.SelectNodes("/information/section/subcategory/item"); 
				foreach(XmlNode node in nodelist)
				{
					try
					{
						nodename = node.Attributes.Item(0).Value; 
						nodeid = node.Attributes["id"].Value;
					}
					catch
					{
						nodeid = " ";
					}
					if (nodeid == id)
					{
						XmlNode deleteNode;
						deleteNode = node;
                   
						XmlNode parent;
						parent = node.ParentNode;
						if (node != null)
						{
							parent.RemoveChild(node); 
							break;
						}
					}
				}
			}
			finally 
			{
				doc.Save(filename);
			}
			deleteSubCategory(filename, subcategory);
		}

		/// <summary>
		/// Removes every subcategory of this name, in any section, that has no child nodes; one
		/// that still holds items is kept. The document is saved in the finally even when nothing
		/// changed.
		/// </summary>
		public void deleteSubCategory(string filename, string subcategory)
		{
		      
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			string name="";
			int itemcnt=0;
			XmlNode xparent = null;

			try 
			{
				doc.Load(filename);
				XmlNodeList nodelist = doc.SelectNodes("/information/section/subcategory"); 
				foreach(XmlNode node in nodelist)
				{
					name = node.Attributes.Item(0).Value.ToString();
					if (subcategory == name)
					{
						// get number of items in this subcategory
						itemcnt = node.ChildNodes.Count;
						xparent = node.ParentNode;
						if (itemcnt == 0)
							xparent.RemoveChild(node); // delete unused subcategory
					}
				}
			}
			finally 
			{
				doc.Save(filename);
			}
		}

        /// <summary>
        /// Removes the first section whose first attribute equals CategoryName, together with all
        /// its items and subcategories, then saves.
        /// </summary>
        public void deleteCategory(string filename, string CategoryName)
        {
            string nodename;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(filename);
                XmlNodeList nodelist = doc.SelectNodes("/information/section");
                            
                foreach (XmlNode node in nodelist)
                {
                    try
                    {
                        nodename = node.Attributes.Item(0).Value;
                    }
                    catch
                    {
                        nodename = " ";
                    }
                    if (nodename == CategoryName)
                    {
                        XmlNode deleteNode;
                        deleteNode = node;

                        XmlNode parent = node.ParentNode;
                        if (node != null)
                        {
                            parent.RemoveChild(node);
                            break;
                        }
                        
                    }
                }
            }
            finally
            {
                doc.Save(filename);
            }
        }

		/// <summary>
		/// Adds a new item. An empty filename falls back to the configured path, the selected
		/// section wins over the new name, and with neither a message is returned instead of
		/// writing. An empty return only means a section name was available, because
		/// WriteXmlDomHome2 swallows its own errors.
		/// </summary>
		public string reInsertNode(string filename, 
			string sectionItem, 
			string newSectionItem, 
			string IssueTextBox, 
			string AnswerTextBox, 
			string KeywordsTextBox, 
			string RefTextBox,
			string subSection)
		{

			string retStr="";

			if (filename == "")
				filename = CreateXmlFileAndPath();
            
			string section = GetSection(sectionItem, newSectionItem);
			if (section == "")
				retStr = "Enter New section name or Select an Area";
			else
			{
				retStr = "";
				// Arguments follow WriteXmlDomHome2's order: question, answer, keywords, section,
				// reference, subsection.
				WriteXmlDomHome2 (filename, IssueTextBox, AnswerTextBox, KeywordsTextBox, section, RefTextBox,subSection);
			}

			return retStr;
		}

		/// <summary>
		/// Appends an item with id max+1 and the current time as date. It goes into the section
		/// named strSection, or, when GetSections returns the root, into a new section appended to
		/// the root. Text values pass through EncodeSpecialCharacters because they are spliced into
		/// InnerXml, which parses markup; the section name is set as an attribute Value and needs
		/// no encoding. Errors reach the caller.
		/// </summary>
		public void WriteXmlDomHome(string strFileName, 
									string strQuestion, 
									string strAnswer,
									string strKeywords, 
									string strSection, 
									string strRef)
		{

			XmlElement elem;
			XmlNode root, section;
			XmlAttribute attrNew;
			XmlDocument xmldocFile = new XmlDocument();
			xmldocFile.XmlResolver = null;
			xmldocFile.Load(strFileName);

			root = xmldocFile.DocumentElement;
			section = GetSections(strSection, root);

			// GetLargestItemId opens the file again from disk; nothing has been saved yet, so it
			// sees the same content as the loaded document.
			double itemid = GetLargestItemId(strFileName);
			itemid = itemid+1;

			if (section.Name == root.Name)
			{
				section = root;
				elem = xmldocFile.CreateElement("section");
				attrNew = xmldocFile.CreateAttribute("name");
				attrNew.Value = strSection;
				elem.Attributes.SetNamedItem(attrNew);

				string strValues = "";

				strQuestion = EncodeSpecialCharacters(strQuestion);
				strAnswer = EncodeSpecialCharacters(strAnswer);
				strKeywords =  EncodeSpecialCharacters(strKeywords);
				strRef = EncodeSpecialCharacters(strRef);

				// DateTime.Now.ToString() writes the date in the current culture, which the search
				// and display methods use to parse it back.
				strValues = 
					"<item id='" + Convert.ToString(itemid) + "'><Question>" + strQuestion +
					"</Question>" +  "<answer>" + strAnswer + "</answer>" + 
					"<keywords>" + strKeywords + "</keywords>" + 
					"<date>" + DateTime.Now.ToString() + "</date>" +
					"<reference>" + strRef + "</reference></item>";

				elem.InnerXml = strValues;
				root.AppendChild(elem);
			}
			else
			{
				elem = xmldocFile.CreateElement("item");
				attrNew = xmldocFile.CreateAttribute("id");
				attrNew.Value = Convert.ToString(itemid);
				elem.Attributes.SetNamedItem(attrNew);

				string strValues = "";

				strQuestion = EncodeSpecialCharacters(strQuestion);
				strAnswer = EncodeSpecialCharacters(strAnswer);
				strKeywords =  EncodeSpecialCharacters(strKeywords);
				strRef = EncodeSpecialCharacters(strRef);

				// do not space above and below following string
				// data is appended at parent node with should be the section
				// this gives me item and attribute
				strValues = 
					"<Question>" + strQuestion+
					"</Question>" +  "<answer>" + strAnswer + "</answer>" +
					"<keywords>" + strKeywords + "</keywords>" + 
					"<date>" + DateTime.Now.ToString() + "</date>" +
					"<reference>" + strRef + "</reference>";

				elem.InnerXml = strValues;
				section.AppendChild(elem);
			}
			xmldocFile.Save(strFileName);
		}

		
		/// <summary>
		/// Same as WriteXmlDomHome plus an optional subcategory, with four cases: a new section
		/// (its item wrapped in a new subcategory when strSubSection is set), an existing section
		/// without subcategory, an existing subcategory, and an existing section with a new
		/// subcategory. Every exception is swallowed; Save is the last step inside the try, so a
		/// failure leaves the file unchanged.
		/// </summary>
		public void WriteXmlDomHome2(string strFileName, 
									string strQuestion, 
									string strAnswer,
									string strKeywords, 
									string strSection, 
									string strRef,
									string strSubSection)
		{
            
		try 
			{
				XmlElement elem, subCat;
				XmlNode root, section, allSubSections;

				XmlAttribute attrNew, attrCategory;
				XmlDocument xmldocFile = new XmlDocument();
				xmldocFile.XmlResolver = null;
				xmldocFile.Load(strFileName);

				root = xmldocFile.DocumentElement;
				section = GetSections(strSection, root);

				double itemid = GetLargestItemId(strFileName);
				itemid = itemid+1;
                
			// GetSections returns the root when no section has this name.
			if (section.Name == root.Name)
			{
				section = root;
				elem = xmldocFile.CreateElement("section");
				attrNew = xmldocFile.CreateAttribute("name");
				attrNew.Value = strSection;
				elem.Attributes.SetNamedItem(attrNew);

				strQuestion = EncodeSpecialCharacters(strQuestion);
				strAnswer = EncodeSpecialCharacters(strAnswer);
				strKeywords =  EncodeSpecialCharacters(strKeywords);
				strRef = EncodeSpecialCharacters(strRef);
                
				string strValues = "";
                
				if (strSubSection != "")
				{
					// The subcategory name is encoded because it lands inside a single-quoted
					// attribute in InnerXml, where a bare apostrophe would end the value; e.g.
					// Bob's becomes Bob&apos;s.
					strValues = 
						"<subcategory name='" + EncodeSpecialCharacters(strSubSection) + 
						"'><item id='" + Convert.ToString(itemid) + "'>" +
						"<Question>" + strQuestion + "</Question>" +  
						"<answer>" + strAnswer + "</answer>" + 
						"<keywords>" + strKeywords + "</keywords>" + 
						"<date>" + DateTime.Now.ToString() + "</date>" +
						"<reference>" + strRef + "</reference></item></subcategory>";
				}
				else
				{
					strValues = 
						"<item id='" + Convert.ToString(itemid) + "'>" +
						"<Question>" + strQuestion + "</Question>" +  
						"<answer>" + strAnswer + "</answer>" + 
						"<keywords>" + strKeywords + "</keywords>" + 
						"<date>" + DateTime.Now.ToString() + "</date>" +
						"<reference>" + strRef + "</reference></item>";
				}
				elem.InnerXml = strValues;
				root.AppendChild(elem);
			}
			else
			{
				subCat = xmldocFile.CreateElement("subcategory");
				attrCategory = xmldocFile.CreateAttribute("name");
				// Built through the DOM, so the name needs no encoding; this element is used only
				// when the subcategory does not exist yet.
				attrCategory.Value = strSubSection;
				subCat.Attributes.SetNamedItem(attrCategory);

				elem = xmldocFile.CreateElement("item");
				attrNew = xmldocFile.CreateAttribute("id");
				attrNew.Value = Convert.ToString(itemid);
				elem.Attributes.SetNamedItem(attrNew);
                


				string strAttr  = "<item id=" + Convert.ToString(itemid) + ">";
				string strValues = "";
                

				strQuestion = EncodeSpecialCharacters(strQuestion);
				strAnswer = EncodeSpecialCharacters(strAnswer);
				strKeywords =  EncodeSpecialCharacters(strKeywords);
				strRef = EncodeSpecialCharacters(strRef);

				if (strSubSection == "")
				{
					strValues = 
						"<Question>" + strQuestion+
						"</Question>" +  "<answer>" + strAnswer + "</answer>" +
						"<keywords>" + strKeywords + "</keywords>" + 
						"<date>" + DateTime.Now.ToString() + "</date>" +
						"<reference>" + strRef + "</reference>";

					elem.InnerXml = strValues;
					section.AppendChild(elem);
				}
				else
				{
					allSubSections = section;
					// Returns the subcategory when it exists, otherwise the section itself, whose
					// Name is "section".
					section = GetSubSection(strSection, strSubSection, root);

					if (section.Name != "section")
					{
						strValues = 
							"<Question>" + strQuestion+
							"</Question>" +  "<answer>" + strAnswer + "</answer>" +
							"<keywords>" + strKeywords + "</keywords>" + 
							"<date>" + DateTime.Now.ToString() + "</date>" +
							"<reference>" + strRef + "</reference>";
						elem.InnerXml = strValues;
					
						section.AppendChild(elem);
					}
					else
					{
						strValues = 
							"<Question>" + strQuestion+
							"</Question>" +  "<answer>" + strAnswer + "</answer>" +
							"<keywords>" + strKeywords + "</keywords>" + 
							"<date>" + DateTime.Now.ToString() + "</date>" +
							"<reference>" + strRef + "</reference>";
						elem.InnerXml = strValues;
					
						// The item goes into the new subcategory, which is then appended to the
						// section.
						subCat.AppendChild(elem);
						section.AppendChild(subCat);
					}
				}
			}
			xmldocFile.Save(strFileName);
			}
			catch
			{
			}
		}


        /// <summary>
        /// Lists section names at any depth, as GetXmlSections does, but prints errors to the
        /// console before returning the names found so far.
        /// </summary>
        public ArrayList GetSections(string filename)
        {
            ArrayList sections = new ArrayList();

            XmlTextReader reader = new XmlTextReader(filename);
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.None;

            try
            {
                while (reader.Read())
                {
                    if (reader.Name == "section")
                    {
                        if (reader.HasAttributes)
                        {
                            reader.MoveToAttribute(0);
                            sections.Add(reader.Value);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message.ToString());
            }
            reader.Close();
            return sections;
        }

		/// <summary>
		/// Returns the selected section when it is non-empty, else the new name, which may itself
		/// be empty; e.g. ("", "Hardware") gives "Hardware" and ("Software", "Hardware") gives
		/// "Software". A null selectedItem throws on Length.
		/// </summary>
		public string GetSection(string selectedItem, string newSection)
		{
			string strSection = null;
            strSection = selectedItem;
            
			if (strSection.Length > 0)
                return strSection;
			else
			{
				if (newSection.Length > 0)
				{
					strSection = newSection;
				}
				else
				{
				} 
				return strSection;
			}
		}

        /// <summary>
        /// Returns true only when both dates are given, both parse, and begin is not after end. Any
        /// other input turns the date filter off rather than failing. Equal dates pass here, and
        /// GetSearchDS then admits the items of that day.
        /// </summary>
        private bool ValidateDate(string BeginDate, string EndDate)
        {
            
            bool ok = true;

            if (BeginDate == "" || EndDate == "")
                ok = false;
            else
            {
                DateTime dtBegin;
                DateTime dtEnd = DateTime.Now;
                dtBegin = DateTime.Now;
            
                try
                {
                    dtBegin = Convert.ToDateTime(BeginDate);
                    dtEnd = Convert.ToDateTime(EndDate);
                }
                catch 
                {
                    ok = false;
                }
                if (ok == true)
                {
                    DateTime now = DateTime.Now;
                    if (dtBegin <= dtEnd)
                        ok = true;
                    else
                        ok = false;

                }
            }
            return ok;

        }

        

        /// <summary>
        /// Replaces &amp; first so the ampersands of the entities added next are not encoded again:
        /// "a&lt;b &amp; c's" becomes "a&amp;lt;b &amp;amp; c&amp;apos;s". Double quotes are left
        /// alone, as the values end up in element text or single-quoted attributes. A null input
        /// throws.
        /// </summary>
        public string EncodeSpecialCharacters(string inputString)
        {
            inputString = inputString.Replace("&", "&amp;");
            inputString = inputString.Replace("<", "&lt;");
            inputString = inputString.Replace(">", "&gt;");
            inputString = inputString.Replace("'", "&apos;");
            return inputString; 
        }
		
		/// <summary>
		/// changes data when all nodes within the same category
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="ItemId"></param>
		/// <param name="Category"></param>
		/// <param name="Issue"></param>
		/// <param name="Answer"></param>
		/// <param name="Keywords"></param>
		/// <param name="Reference"></param>
		public void SameCategoryChangeNodeData(string filename, string ItemId, string Category, string Issue, string Answer, 
			string Keywords, string Reference, string OriginalSubCategory)
		{
			string nodeid;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(filename);


			XmlNodeList nodelist;

			// Items without a subcategory are looked for directly under sections, others under
			// subcategories; the item stays where it is and only its text changes.
			if (OriginalSubCategory == "")
				nodelist = doc.SelectNodes("/information/section/item");
			else
				nodelist = doc.SelectNodes("/information/section/subcategory/item");

			int cnt  = 0;
			while (cnt < nodelist.Count)
			{
				try
				{
					nodeid = nodelist[cnt].Attributes["id"].Value;
				}
				catch
				{
					nodeid = "";
				}
				if (ItemId == nodeid)
				{
					// Children are addressed by position, assuming the written order Question,
					// answer, keywords, date, reference, and the date becomes the current time.
					// InnerText escapes markup itself, so no encoding is applied. If a child is
					// missing, the fields set before the error stay changed and the file is still
					// saved.
					try
					{
						nodelist[cnt].ChildNodes.Item(0).InnerText = Issue;
						nodelist[cnt].ChildNodes.Item(1).InnerText = Answer;
						nodelist[cnt].ChildNodes.Item(2).InnerText = Keywords;
						nodelist[cnt].ChildNodes.Item(3).InnerText = DateTime.Now.ToString();
						nodelist[cnt].ChildNodes.Item(4).InnerText = Reference;
					}
					catch
					{
					}
					break;
				}
				cnt++;
			}	

			// Saved even when no item matched, which leaves the content unchanged.
			doc.Save(filename);
		}

        /// <summary>
        /// Collects the id column of the given DataSet's "xmlDT" table, then streams this
        /// instance's file and adds the Question and answer of each item whose first attribute is
        /// one of those ids. Output follows file order, not input order, and an id repeated in the
        /// input still yields one row. Any error, such as a missing "xmlDT" table, is swallowed and
        /// the rows gathered so far are returned.
        /// </summary>
        public DataSet ConvertDataSets(DataSet ds)
        {
            DataSet dsReturnDataSet = new DataSet();
            string issue = null;
            string response = null;
            string id = null;
            string nameColumn = null;
            string nameRow = null;
            int j = 0;

            // search the xml file for items that match the row id number on the dataset selected
            // at the gui. add all data associated with the row id number to the dataset
            try
            {
                XmlTextReader reader = new XmlTextReader(xmlName);
                reader.XmlResolver = null;
                reader.WhitespaceHandling = WhitespaceHandling.None;

                DataTable dtLocal = dsReturnDataSet.Tables.Add("xmlDT");
                dtLocal.Columns.Add("Issue", System.Type.GetType("System.String"));
                dtLocal.Columns.Add("Response", System.Type.GetType("System.String"));
                
                DataRow dr = dtLocal.NewRow();

                ArrayList arrRows = new ArrayList();
                // loop through datasets that were sent to gui. add id values to collection
                foreach (DataRow drDSRows in ds.Tables["xmlDT"].Rows)
                {
                    foreach (DataColumn dc in ds.Tables["xmlDT"].Columns)
                    {
                        nameRow = dc.ToString();
                        id = drDSRows[dc].ToString();
                        if (nameRow == "id")
                            arrRows.Add(id);
                    }
                }

                // now that all id's needed are loaded, read xml file
                // looking for id matches. when one is found and the xml file
                // and the id collection match, add issue and response data to 
                // a datatable which is used to return a dataset to the gui

                while (reader.Read())
                {
                    if (reader.Name == "item")
                    {
                        if (reader.HasAttributes)
                        {
                            reader.MoveToAttribute(0);
                            nameColumn = reader.Value;
                            reader.MoveToElement();

                            // The first two children are read by position and taken as Question
                            // and answer.
                            reader.Read();
                            issue = reader.ReadString();
                            reader.Read();
                            response = reader.ReadString();

                            j=0;
                            for (j=0; j< arrRows.Count; j++)
                            {
                                if (nameColumn == arrRows[j].ToString())
                                {
                                    dr[0] = issue;
                                    dr[1] = response;

                                    dtLocal.Rows.Add(dr);
                                    dr = dtLocal.NewRow();
                                    // Setting j to Count ends the search after the first match.
                                    j = arrRows.Count;
                                }
                            }
                        }
                    }
                }
                reader.Close();
            }
            catch
            {
            }            

            return dsReturnDataSet;
        }

        
        /// <summary>
        /// For each id in the first table, fetches the item from the configured file through
        /// GetItemData and maps list entries 0 to 5 (section, issue, answer, keywords, date,
        /// reference) to this table's columns. Ids not found return an empty list and are skipped
        /// by the Count check. Each collected row then becomes one insert statement run through DB,
        /// with every value passed through EscapeSql.
        /// </summary>
        public void SendDataSetToDatabase(DataSet ds)
        {
            string issue="";
            string response="";
            string keywords="";
            string reference="";
            string section="";
            string mod="";
            string nameColumn;
            string nameValue;
            string tempXmlFile="";
            ArrayList xmlItemData = new ArrayList();
            DataSet dsItems = new DataSet();
            DataTable dtdsItems = dsItems.Tables.Add();
            dtdsItems.Columns.Add("issue", System.Type.GetType("System.String"));
            dtdsItems.Columns.Add("response", System.Type.GetType("System.String"));
            dtdsItems.Columns.Add("keywords", System.Type.GetType("System.String"));
            dtdsItems.Columns.Add("reference", System.Type.GetType("System.String"));
            dtdsItems.Columns.Add("section", System.Type.GetType("System.String"));
            dtdsItems.Columns.Add("last modified", System.Type.GetType("System.String"));
            DataRow drdsItems = dtdsItems.NewRow();

            foreach (DataRow drOuterLoop in ds.Tables[0].Rows)
            {
                foreach (DataColumn column in ds.Tables[0].Columns)
                {
                    nameColumn = column.ToString();
                    nameValue = drOuterLoop[column].ToString();
                    if (nameColumn == "id")
                    {
                        // A default-constructed instance reads the config path and creates the
                        // file there if it is missing; this happens once per id.
                        xmlInterface xml = new xmlInterface();
                        tempXmlFile = xml.CreateXmlFileAndPath();
                        xmlItemData = xml.GetItemData(tempXmlFile, nameValue);
                        if (xmlItemData.Count > 1)
                        {
                            drdsItems[4] = xmlItemData[0].ToString();
                            drdsItems[0] = xmlItemData[1].ToString();
                            drdsItems[1] = xmlItemData[2].ToString();
                            drdsItems[2] = xmlItemData[3].ToString();
                            drdsItems[5] = xmlItemData[4].ToString();
                            drdsItems[3] = xmlItemData[5].ToString();
                            dtdsItems.Rows.Add(drdsItems);
                            drdsItems = dtdsItems.NewRow();
                        }
                    }
                 }
            }


            string strSQL;
            
            // The switch copies the row's columns into locals by name, so it does not depend on
            // column order.
            foreach (DataRow drInnerLoop in dsItems.Tables[0].Rows)
            {
                foreach (DataColumn column in dsItems.Tables[0].Columns)
                {
                    nameColumn = column.ToString();
                    nameValue = drInnerLoop[column].ToString();
                    switch (nameColumn)
                    {
                        case "issue":
                            issue = nameValue;
                            break;
                        case "response":
                            response = nameValue;
                            break;
                        case "keywords":
                            keywords =nameValue;
                            break;
                        case "reference":
                            reference = nameValue;
                            break;
                        case "section":
                            section = nameValue;
                            break;
                        case "last modified":
                            mod = nameValue;
                            break;
                        default:
                            break;
                    }
                }

                strSQL = "insert into kb..kb_items (title, response, keywords, reference, category, datemodified) values ('" +
                    EscapeSql(issue) + "', '" + EscapeSql(response) + "', '" + EscapeSql(keywords) + "', '" + EscapeSql(reference) + "', '" +
                    EscapeSql(section) + "', '" + EscapeSql(mod) + "')";

                DB db = new DB(configFileName );
                db.RunScript(strSQL);
            }
        }

        /// <summary>
        /// Doubles single quotes so a value like O'Brien stays inside its quoted SQL literal as
        /// O''Brien; null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
                return "";
            return value.Replace("'", "''");
        }
		
    }
}

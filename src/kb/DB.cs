using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
namespace kb
{
	/// <summary>
	/// Summary description for DB.
	/// </summary>
	public class DB
	{

		//Declare variables
		string m_ConnectionString;
		string m_sproc;

		SqlConnection m_dbConn;
		
		/// <summary>
		/// Constructors
		/// </summary>
		public DB()
		{
			try 
			{

				(m_dbConn.State.ToString()).ToString();
			}
			catch 
			{
				Connect();
			}
		}
		/// <summary>
		/// strDB is used as the server name in the connection string, not a database name.
		/// </summary>
		public DB(string strDB)
		{
			// m_dbConn is null at this point, so the catch always runs and connects to strDB.
			try 
			{
				((object)m_dbConn.State).ToString();
			}
			catch 
			{
				Connect(strDB);
			}
		}

		//Destructor
		~DB()
		{
			CloseConnection();
		}

	

		/// <summary>
		///  Connect to the database, return a string to indicate connection status
		///  for debugging and for overloading below
		/// </summary>
		public string Connect()
		
		{

			
			// Windows sign-in is used, so the connection runs as the current Windows user.
			m_ConnectionString = "SERVER=sqlhost.example;Integrated Security=SSPI;Persist Security Info=False;Connect Timeout=5;";
			
			m_dbConn = new SqlConnection(m_ConnectionString);
		
			// An empty string means the connection is open; on failure the connection is left
			// closed and no exception reaches the caller.
			try 
			{
				m_dbConn.Open();
				return "";
			}
			catch 
			{
				return "Could not connect";
			}
			
			}
		public string Connect(string strDB)
		{

		
			m_ConnectionString = "SERVER=" + strDB + ";Integrated Security=SSPI;Persist Security Info=False;Connect Timeout=10;";
		
			m_dbConn = new SqlConnection(m_ConnectionString);
		
			try 
			{
				m_dbConn.Open();
				return "";
			}
			catch 
			{
				return "Could not connect";
			}
			
		}

		/// <summary>
		/// Close the database connection
		/// </summary>
		public void CloseConnection()
			{
			// A failed close is ignored, because this also runs from the finalizer.
			try {m_dbConn.Close();}
			catch {}
		}
	
		/// <summary>
		/// Run a stored procedure that doesnt return a result set
		/// </summary>
		/// <param name="strSproc">
		/// the sproc name followed by its parameter values
		/// </param>
		public int RunSproc(string strSproc)
		{
			// strSproc holds the procedure name, followed by a space and its values if it has any,
			// for example "proc 5 abc".
			SqlCommand m_dbComm = new SqlCommand(GetFirstParam(strSproc),m_dbConn);
			m_dbComm.CommandType = CommandType.StoredProcedure;
		
			
			//Parameter Handler
			ParamHandler (m_dbComm, strSproc);

			return m_dbComm.ExecuteNonQuery();

			
		}

		public string RunScalarQuery(string ScalarQuery)

		{
			string ScalarValue;
			//Run the query

			SqlCommand m_dbComm = new SqlCommand(ScalarQuery,m_dbConn);
			// The value is returned as text, whatever its type; no rows gives an empty string.
			ScalarValue = Convert.ToString(m_dbComm.ExecuteScalar());


			return ScalarValue;

		}
		
		/// <summary>
		/// Function GetDatabases will grab the databases located
		/// on the sql server and needs no parameters.  Returns an arraylist
		/// of the databases found on the server.
		/// </summary>
		public ArrayList GetDatabases()
		{

			ArrayList databases = new ArrayList();
			
			string query = "sp_Databases";

			// This overload reads only from an open connection; otherwise it returns an empty
			// list.
			if (m_dbConn.State.ToString() == "Open")
			{
				// Errors are swallowed, so a failure returns whatever names were read before it.
				try
				{
					SqlCommand m_dbComm = new SqlCommand(query,m_dbConn);
			
					//Collect the datarecords
					SqlDataReader dataR = m_dbComm.ExecuteReader(CommandBehavior.Default);

					//load the arraylist with the database names
					while(dataR.Read())
					{
						databases.Add(dataR.GetString(0));
					}
					dataR.Close();
			
				}
				catch
				{
				}
					
			}
			

			return databases;
			
		}

		/// <summary>
		/// servername is not read; this lists databases on the server of the current connection.
		/// </summary>
		public ArrayList GetDatabases(string servername)
		{
			ArrayList databases = new ArrayList();
			
			string query = "sp_Databases";

			try
			{
				SqlCommand m_dbComm = new SqlCommand(query,m_dbConn);
			
				//Collect the datarecords
				SqlDataReader dataR = m_dbComm.ExecuteReader(CommandBehavior.Default);

				//load the arraylist with the database names
				while(dataR.Read())
				{
					databases.Add(dataR.GetString(0));
				}
				dataR.Close();
			
			}
			catch
			{
			}

			return databases;
		}
		/// <summary>
		/// Function GetTables will grab the tables located
		/// in a database and needs no parameters.  Returns an arraylist
		/// of the tables found in a database.
		/// </summary>
		public ArrayList GetTables()
		{
			// The join gives one row per column, so distinct leaves one row per user table ('U').
			string query = "select distinct so.name from syscolumns sc inner join sysobjects so on so.id=sc.id where so.xtype = 'U'";
			ArrayList tables = new ArrayList();

			try
			{
				SqlCommand m_dbComm = new SqlCommand(query,m_dbConn);
			
				//Collect the datarecords
				SqlDataReader dataR = m_dbComm.ExecuteReader(CommandBehavior.Default);

				//load the arraylist with the table names
				while(dataR.Read())
				{
					tables.Add(dataR.GetString(0));
				}
				dataR.Close();
			
			}
			catch
			{
			}
		
			return tables;

		}

		public DataTable BindSproc(string strSproc)
		{

			DataTable dt = new DataTable();
		
		
			string strSorceSproc = GetFirstParam(strSproc);

			SqlCommand m_dbComm = new SqlCommand(strSorceSproc, m_dbConn);
			m_dbComm.CommandType = CommandType.StoredProcedure;
			// Zero removes the time limit, so a long procedure blocks until it finishes.
			m_dbComm.CommandTimeout = 0; 

			//Parameter Handler
			ParamHandler(m_dbComm, strSproc); 

			try 
			{
				SqlDataAdapter da = new SqlDataAdapter(m_dbComm);
				da.Fill(dt);
				return dt;
			}
			catch
			{
				// Any failure during Fill returns an empty table instead of an error.
				dt.Clear();
				return dt;
			}

		
		}

		/// <summary>
		/// This function is used to add the parameters of a stored procedure to a command.
		/// It doenst' require the name of the stored procedure, just 
		/// the entire string of the sproc plus parameters.
		/// </summary>
		/// <param name="SqlComm">
		/// Object of the Current SqlCommand Procedure, the params are a property of the 
		/// SqlCommand Procedure.  Required field when using this function.
		/// </param>
		/// <param name="EntireString">
		/// EntireString = Sproc name + params (as string)
		/// This parameter is required.
		/// </param>
		private void ParamHandler (SqlCommand sqlComm, string strEntireString)
		{
		
			string strSourceSproc = GetFirstParam(strEntireString);
		
			string strArgumentname;//
			string strArgumentvalue; //
			

			//Call the params function which returns an ArrayList of
			//sproc params, so A = Sproc argument names and B = their type
			ArrayList A = GetSprocArguments (strSourceSproc);
		
			// A holds name and xtype in turn, so colcount is twice the number of parameters.
			int colcount = A.Count; //get the array count to use as record counter

			//Now get arraylist of values A=proc values
			ArrayList B = new ArrayList();
			B = GetSprocValues (strEntireString);


			//Loop through the arrays and create the parameter
			for (int a = 0, b=0 ; b<colcount ; a++, b++)
			
			{
			
				strArgumentname = A[b].ToString();

				//Get the vararg name, skip the type
				b++;
					
				//strArgumentname, strArgumenttype are the sql args for the stoteproc
				string strArgumenttype = A[b].ToString();
				// xtype arrives as a boxed object from the reader and is read back through its
				// text.
				int intArgumenttype = Convert.ToInt16(A[b].ToString());
				
				
				//strGetvalue is everything else
				strArgumentvalue = B[a].ToString();


				//Now create the parameter
				CreateSqlParameter(sqlComm, strArgumentname, strArgumentvalue, intArgumenttype);

			}
		}
		
		/// <summary>
		/// Get the sproc name from the output of the GetSprocs function
		/// </summary>
		/// <param name="strSproc">
		/// A string containing the sproc and possibly variables
		/// </param>
		/// <returns>
		/// Returns only the string of the stored procedure
		/// </returns>
		private string GetFirstParam(string strSproc)
		{

			//local variables
			string strReturn=" ";
			
			
			//find index of string 1st space; a name alone has none
			int x=strSproc.IndexOf(" ",1);
			if (x < 0)
				x = strSproc.Length;

			//save the sproc name to StrReturn variable
			strReturn = strSproc.Substring(0,x);

			return strReturn;
		}

		/// <summary>
		/// Function to create a sql parameter used in call to sql database
		/// </summary>
		/// <param name="argName">
		/// The name of the parameter
		/// </param>
		/// <param name="argValue">
		/// The value of the argument
		/// </param>
		/// <param name="xtype">
		/// The type is the same as the syscolumns xtype attribute, we have to call the system 
		/// table to figure out the xtype for specified arguments.  
		/// </param>
		private void CreateSqlParameter(SqlCommand sqlComm, string argName, string argValue, int xtype)
		{

			//Create parametr and use param type to handle type
			SqlParameter m_dbParam = GetParamType(argName, xtype);
		
			m_dbParam.IsNullable = true;
			// The value stays a string; ADO.NET converts it to the declared SqlDbType at
			// execution, and text that cannot convert fails there.
			m_dbParam.Value = argValue;
			m_dbParam.Direction = ParameterDirection.Input;

			//Finally	Add Param to Sqlcommand procedure
			sqlComm.Parameters.Add(m_dbParam);

		}

		/// <summary>
		/// This function is called from the ParamHandler function above it returns
		/// an arraylist of all the parameter values to be used in the constructed
		/// sql commmand to call the particular stored procedure.    
		/// </summary>
		/// <param name="argv">
		/// The stored procedure to be used    
		/// </param>
		private ArrayList GetSprocValues(string strSproc)
		{

			ArrayList 	A = new System.Collections.ArrayList();
			
			int i, recordcount;
			string[] Temp;
		
			string strDelim = " ";  
			char[] Delim = strDelim.ToCharArray();
		
			A.Clear();

			//Grab the params and save them to the arraylist of sprocs,
			//one for each value after the name
			for (i=0, recordcount=1 ; i<recordcount ; i++) 
			{
				Temp = strSproc.Split(Delim);	
				m_sproc = Temp[0];
			
					recordcount=Temp.Length;
					if(i>0)
					{
						// Empty tokens from repeated spaces are dropped, which shifts later values
						// down one place.
						if(Temp[i].Length>0)
							A.Add(Temp[i]);
					}
			}
		
			return A;
		}

		

		//////////////////////////////////////////////////////////////////////////////

		public DataTable RunQuery(string strQry)
		{
			DataTable dt = new DataTable();

			try 
			{
                SqlDataAdapter da = new SqlDataAdapter(strQry, m_dbConn);

				da.Fill(dt);
				
				return dt;
			} 
			catch 
			{
				dt.Clear();
				return dt;
			}
		}
		/// <summary>
		/// RunQuery for a query that names its values (@name); they are passed as parameters.
		/// </summary>
		public DataTable RunQuery(string strQry, params SqlParameter[] parameters)
		{
			DataTable dt = new DataTable();

			try 
			{
				SqlCommand m_dbComm = new SqlCommand(strQry, m_dbConn);
				m_dbComm.Parameters.AddRange(parameters);
				SqlDataAdapter da = new SqlDataAdapter(m_dbComm);

				da.Fill(dt);
				
				return dt;
			} 
			catch 
			{
				dt.Clear();
				return dt;
			}
		}
		/// <summary>
		/// RunScript is used to execute ad hoc queries.  RunQuery returns a result set, RunScript just executes t he query.
		/// </summary>
		/// <param name="strQry">
		/// </param>
		public void RunScript(string strQry)
		{
			try 
			{
                SqlCommand m_dbComm = new SqlCommand(strQry, m_dbConn);
				m_dbComm.ExecuteNonQuery();
            } 
            catch (Exception ex) 
			{
				string msg = ex.Message;
				// the caller is told that the script failed
				throw;
			}
		}
		/// <summary>
		/// Call this function to get the argument (parameters) names and types for
		/// the supplied s-proc.  This function is called from the
		/// ParamHandler function above.
		/// </summary>
		public ArrayList GetSprocArguments(string sprocname)
		{
			SqlDataReader result;
			//We create a new string arraylist to be populated with results and returned to the
			//calling function.  
			ArrayList	strPropValues = new ArrayList();
			strPropValues.Clear();

			//We have found we have to query a system table to get arguments of a sql object

			//Compose the SQL Query
			string query = "select sc.name, sc.xtype from syscolumns sc inner join sysobjects so on so.id=sc.id where so.name = @sprocname order by sc.colid";
				
			//Call the database and collects the results into the sql data reader object 'result'
			SqlCommand cmd = new SqlCommand(query, m_dbConn);
			// Passing the name as a parameter keeps it out of the query text; a null name becomes
			// DBNull.
			cmd.Parameters.AddWithValue("@sprocname", (object)sprocname ?? DBNull.Value);
			result = cmd.ExecuteReader();

			//Loop through the arguments and collect them into the Arraylist we defined @ 'strpropsvalues'
			//Index [0] of the arraylist will be the name of the parameter is is type ARGUMENT
			//Index [1] of the arraylist will be the value of the xtype field of the syscolumns table.
			//The values of THESE experimentation extracted from syscolumns were:
			//	char 175
			//	varchar 167
			//	datetime 61
			while(result.Read())
			{	
			
				// Each row adds two entries, name then xtype, which ParamHandler reads in pairs.
				strPropValues.Add(result.GetString(0)); 
				strPropValues.Add(result.GetValue(1));
				
			}
			result.Close();

			return strPropValues;
		}
		
		/// <summary>
		/// Returns a sql parameter type based on the sql data type which is determined by
		/// the xtype field in the syscolumns table.  This function is called from the
		/// CreateSqlParameter function above
		/// </summary>
		/// <param name="argType">
		/// Xtype attribute from system table syscolumns.  Describes
		/// the sql datatype as Integer i.e. def: char = 175
		/// </param>
		/// <returns></returns>
		private SqlParameter GetParamType(string argName, int xtype)
		{
			SqlParameter m_dbParam;

			// xtype values not listed here fall back to VarChar.
			switch(xtype)
			{
			
				case 167:
                m_dbParam = new SqlParameter(argName,SqlDbType.VarChar);
					break;
				case 34:
					m_dbParam = new SqlParameter(argName,SqlDbType.Image);
					break;
				case 56:
					m_dbParam = new SqlParameter(argName,SqlDbType.Int);
					break;
				case 35:
					m_dbParam = new SqlParameter(argName,SqlDbType.Text);
					break;
				case 60:
					m_dbParam = new SqlParameter(argName,SqlDbType.Money);
					break;
				case 52:
					m_dbParam = new SqlParameter(argName,SqlDbType.SmallInt);
					break;
				case 58:
					m_dbParam = new SqlParameter(argName,SqlDbType.SmallDateTime);
					break;
				case 175:
					m_dbParam = new SqlParameter(argName,SqlDbType.Char);
					break;
				case 231:
					m_dbParam = new SqlParameter(argName,SqlDbType.NVarChar);
					break;
				case 239:
					m_dbParam = new SqlParameter(argName,SqlDbType.NChar);
					break;
				case 61:
					m_dbParam = new SqlParameter(argName,SqlDbType.DateTime);
					break;
				default :
                    m_dbParam = new SqlParameter(argName, SqlDbType.VarChar);
					break;
					
			}
			
			return m_dbParam;
		}

		private void SprocProcess()
		{
			DB ConnectDB = new DB();
			DataTable mypet = new DataTable();
			mypet = ConnectDB.BindSproc("some sproc name");
			ConnectDB.CloseConnection();
		}


	}
}

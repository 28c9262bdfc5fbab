using System.Windows.Forms;
using Microsoft.Win32;

namespace KBWindowsApp
{
	/// <summary>
	/// Summary description for SaveFormat.
	/// </summary>
	public class SaveFormatx
	{
        //accessors and mutators for save format and fileName. Setter and getters for DB saving also included.
		public bool SaveLocalFormat;
		public string fileName;
		
		//constructer
		public SaveFormatx()
		{}
		#region Save Form Format
		
        //Retrieves data format from registry
		public bool SaveFormatLocally() 
		{
			string OFlag = "false";
  			// If the key or value is missing, this returns "false" and also writes SaveLocally =
  			// "true". A first run therefore reads false, and later runs read true.
  			OFlag = GetMITENIXRegistry("SaveLocally");
			// The comparison is case-sensitive; "True" counts as false.
			if( OFlag == "true" ) 
			{
				SaveLocalFormat = true;
				// Appends on every call that reads true; a null fileName becomes "\infoBox.xml".
				fileName += "\\infoBox.xml"; 
			}
			else
				SaveLocalFormat=false;
			return SaveLocalFormat;
		}
		
        //Stores data to Registry
		public void SetFormatLocally( bool local) 
		{
			//if its true then save locally
			if( local )
				SetMITENIXRegistry("SaveLocally", "true");
			else
				SetMITENIXRegistry("SaveLocally", "false");
		}
		
        //Get Registry	
	private string GetRegistry()
		{
			string OFlag = "false";
			try 
			{			
				RegistryKey masterKey = Registry.CurrentUser;
				RegistryKey keybns =  Registry.CurrentUser.OpenSubKey("SOFTWARE\\MITENIX\\KnowledgeBase");
				OFlag = keybns.GetValue("SaveLocally").ToString();
				keybns.Close();
			}
			catch
			{}
			return OFlag;
		}
		
        //Set Registry
		private void SetRegistry(string saveLocally) 
		{
			RegistryKey masterKey = Registry.CurrentUser;
			RegistryKey keybns =  masterKey.OpenSubKey("SOFTWARE\\MITENIX\\KnowledgeBase", true);
			
			// OpenSubKey returns null when the key is absent, so it is created and then reopened
			// writable.
			if( keybns==null )
			{
				masterKey.CreateSubKey("SOFTWARE\\MITENIX\\KnowledgeBase").Close();
				keybns =  masterKey.OpenSubKey("SOFTWARE\\MITENIX\\KnowledgeBase", true);
			}
					
			try 
			{
				keybns.SetValue("SaveLocally", saveLocally);
				keybns.Close();
			}
			catch
			{}
		}
		#endregion
        //Set/Getsql server name to registry
		public void SetSqlServerName( string SQLServerName)
		{
			SetMITENIXRegistry("SQLSERVER", SQLServerName);
		}

		public string GetSqlServerName()
		{
			string SQLName = "";
			// With no stored server this returns the text "false", not an empty string.
			SQLName = GetMITENIXRegistry("SQLSERVER");
			return SQLName;
		}

        //gets MITENIX registry gien KeyName
		private string GetMITENIXRegistry(string KeyName)
		{
			string OFlag = "false";
			try 
			{			
				RegistryKey masterKey = Registry.CurrentUser;
				RegistryKey keybns =  Registry.CurrentUser.OpenSubKey("SOFTWARE\\MITENIX\\KnowledgeBase");
				OFlag = keybns.GetValue( KeyName ).ToString();
				keybns.Close();
			}
			catch
			{
				// A missing SaveLocally is written as "true"; other values are left as they are.
				if( KeyName == "SaveLocally" )
					SetMITENIXRegistry("SaveLocally", "true");
			}
			return OFlag;
		}
		
        //sets registry subkey with value
		private void SetMITENIXRegistry( string KeyName, string KeyValue)
		{
			RegistryKey masterKey = Registry.CurrentUser;
			RegistryKey keybns =  masterKey.OpenSubKey("SOFTWARE\\MITENIX\\KnowledgeBase", true);
			
			if( keybns==null )
			{
				masterKey.CreateSubKey("SOFTWARE\\MITENIX\\KnowledgeBase").Close();
				keybns =  masterKey.OpenSubKey("SOFTWARE\\MITENIX\\KnowledgeBase", true);
			}
					
			// Write failures are swallowed, so the caller cannot tell whether the value was
			// stored.
			try 
			{
				keybns.SetValue( KeyName, KeyValue);
				keybns.Close();
			}
			catch
			{}
		}
	
		#region config flie
		private void GetConfigData() 
		{}
	
		private string GetConfigFile(string KeyName)
		{
			return fileName;
		}
		
		#endregion
	}
}

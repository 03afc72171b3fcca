using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections;

namespace VelbeTia
{
	internal class ErrorHandler
	{
		// DalraTor error(s) we need to address
		// The IDs are looked up in the message table loaded from XML, so each must match an ID
		// attribute in that file.
		public static string TF_MSG_FILE_NOT_FOUND	= "err1";
		public static string TF_MSG_FAILED_TO_LOAD	= "err2";
		public static string TF_MSG_NOENOUGH_SPACE	= "err3";
		public static string TF_MSG_NOT_INSTALLED	= "err4";
		public static string TF_MSG_APP_RUNNING		= "err5";
		public static string TF_MSG_APP_UPDATING	= "err6";
		public static string TF_MSG_APP_UNINSTALLING= "err7";
		public static string TF_MSG_NO_MIN_VER		= "err8";

		private static bool m_bInitialized			= false;
		private static Hashtable m_tblMessages		= null;

		static public bool Initialized
		{
			get { return m_bInitialized; }
			private set { m_bInitialized = value; }
		}

		// Our Error code sheet / XML parser
		static public XmlDocument messages
		{
			set { ParseMessageXML(value); }
		}

		static public void ShowErrorByID(string strID)
		{
			//	Lets get the error data
			string strErr = ErrorHandler.GetErrorByID(strID);
			
			// Lets do what we need to do...
			MessageBox.Show(strErr, "DalraTor Updater: Failed");
		}

		static public void ShowErrorMessage(string strMessage)
		{
			// Lets do what we need to do...
			MessageBox.Show(strMessage, "DalraTor Updater: Failed");
		}

		/// <summary>
		/// Any lookup failure, including an ID that is not in the table or a table that was never
		/// loaded, yields "Unknown Error..." rather than throwing.
		/// </summary>
		static public string GetErrorByID(string strID)
		{
			string strError = string.Empty;
			try
			{
				strError = m_tblMessages[strID].ToString();
			}
			catch ( Exception )
			{
				strError = "Unknown Error...";
			}
			return strError;
		}

		/// <summary>
		/// Setting this again adds to the existing table, so a second load with any repeated ID
		/// makes Hashtable.Add throw.
		/// </summary>
		private static void ParseMessageXML(XmlDocument xmlMessages)
		{
			// No document
			if ( xmlMessages == null )
				return;

			// Initialize the table
			if ( m_tblMessages == null )
				m_tblMessages = new Hashtable();

			// Get the errors
			XmlNodeList errors = xmlMessages.GetElementsByTagName("errors")[0].ChildNodes;
			string strID;
			string strMessage;
			foreach(XmlNode error in errors)
			{
				strID = error.Attributes["ID"].InnerText;
				strMessage = error.InnerText;
				m_tblMessages.Add(strID, strMessage);
			}

			// Initialized is set only after every entry has been added.
			Initialized = true;
		}
	}
}

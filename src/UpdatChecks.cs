using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;

using Microsoft.Win32;

namespace VelbeTia
{
	class UpdatChecks
	{
		// Some general constants
		private static string DALRATOR_APP = "DalraTor";
		private static string DALRATOR_UPDATER = "VelbeTia";
		private static string DALRATOR_UNINSTALLER = "PriteRex";
		private static string DALRATOR_OLD_UNINSTALLER = "Uninstaller";
        private static string DALRATOR_32BIT_REGKEY = @"SOFTWARE\Gardezo\DalraTor";
        private static string DALRATOR_64BIT_REGKEY = @"SOFTWARE\Wow6432Node\Gardezo\DalraTor";
		private static string DALRATOR_VERSION_FILE = @"Website\DesktopApp\ServerSide\UpdateVersion.xml";

		private XmlDocument m_xmlInstalledVersion;

		public XmlDocument InstalledVersionXML 
		{
			get {return m_xmlInstalledVersion;}
			private set {m_xmlInstalledVersion = value;}
		}

		public UpdatChecks()
		{
			InstalledVersionXML	= new XmlDocument();
		}

		///////////////////////////////////////////////////////////////////////////////////
		///	PROMARY CHECKS
		///////////////////////////////////////////////////////////////////////////////////
		public bool CanUpdate(string strMinReqVer)
		{
			if ( !IsDalraTorInstalled() ) 
			{
				// App isn't installed we can't update / install
				ErrorHandler.ShowErrorByID(ErrorHandler.TF_MSG_NOT_INSTALLED);
				return false;
			}
			
			if ( IsDalraTorRunning() )
			{
				// App is running, can't update while running
				ErrorHandler.ShowErrorByID(ErrorHandler.TF_MSG_APP_RUNNING);
				return false;
			}
			
			if ( IsDalraTorUpdating() )
			{
				// App is being updated in the background
				ErrorHandler.ShowErrorByID(ErrorHandler.TF_MSG_APP_UPDATING);
				return false;
			}

			if( IsDalraTorUninstalling() )
			{
				// App is being uninstalled
				ErrorHandler.ShowErrorByID(ErrorHandler.TF_MSG_APP_UNINSTALLING);
				return false;
			}

			if ( !IsMinReqVersionInstalled(strMinReqVer) )
			{
				// No minimum required version installed
				ErrorHandler.ShowErrorByID(ErrorHandler.TF_MSG_NO_MIN_VER);
				return false;
			}

			return true;
		}

		///////////////////////////////////////////////////////////////////////////////////
		/// FETCH LOCAL COPY DATA
		///////////////////////////////////////////////////////////////////////////////////
		public bool IsCodeUptoDate(string strUpdateVer)
		{
			Version verInstalled = GetInstalledVersion();

			// App isn't installed we can update
			if ( verInstalled == null )
				return false;

			// Convert.ToInt32 throws on a non-numeric offer, and a Version built from only two or
			// three parts has Revision -1, so it never counts as current.
			if ( verInstalled.Revision >= Convert.ToInt32(strUpdateVer) )
				return true;

			// Code isn't upto date we must update
			return false;
		}

		///////////////////////////////////////////////////////////////////////////////////
		///	GET INSTALLED VERSION
		///////////////////////////////////////////////////////////////////////////////////
		public Version GetInstalledVersion()
		{
			// Check if DalraTor is installed, if not we don't have a version
			if ( !IsDalraTorInstalled() ) 
			{
				// App isn't installed we can update
				return null;
			}

			// Lets check the installed version
			string strInstalledVersionPath = VelbeTia.TF_INSTALL_LOCATION + DALRATOR_VERSION_FILE;

			// Lets do a sanity check
			if ( File.Exists(strInstalledVersionPath) )
			{
				// Load the installed version file
				try
				{
					InstalledVersionXML.Load(strInstalledVersionPath); 
				}
				catch (Exception)
				{
					// Couldn't load the installed version
					ErrorHandler.ShowErrorByID(ErrorHandler.TF_MSG_FAILED_TO_LOAD);
					return null;
				}

				// Parse the update version values
				XmlNodeList  currentVersion = InstalledVersionXML.GetElementsByTagName("currentversion");
				XmlNode version = currentVersion[0];

				string strVersion = version.InnerText;
				Version verCurrent= new Version(strVersion);

				if ( (verCurrent.Major == 1) && (verCurrent.Build == 0) )
				{
					string[] tokens = strVersion.Split('.');
					// A Version with Build set has three or four parts; only four can be swapped.
					if ( tokens.Length > 3 )
					{
						// We need to swap the revision and build
						string temptoken = tokens[2];
						tokens[2] = tokens[3];
						tokens[3] = temptoken;

						strVersion = tokens[0] + "." + tokens[1] + "." + tokens[2] + "." + tokens[3];
					}
				}

				return new Version(strVersion);
			}

			// We don't have a suitable installation
			return null;
		}

		///////////////////////////////////////////////////////////////////////////////////
		///	Check if DalraTor is installed
		///////////////////////////////////////////////////////////////////////////////////
		private bool IsDalraTorInstalled()
		{
			// DalraTor installation files are inplace
			RegistryKey rkDalraTor = Registry.LocalMachine.OpenSubKey(DALRATOR_32BIT_REGKEY); 
			
			// Doesn't reside in the 32 bit os, lets check the 64 bit os 
			if ( rkDalraTor == null )
			{
				rkDalraTor = Registry.LocalMachine.OpenSubKey(DALRATOR_64BIT_REGKEY); 

				// 64 bit os doesn't contain the registered program
				// DalraTor must not be installed
				if ( rkDalraTor == null )
					return false;

				rkDalraTor.Close();
			}
			else
			{
				rkDalraTor.Close();
			}

			// We found DalraTor installed
			return true;
		}

		///////////////////////////////////////////////////////////////////////////////////
		/// Check if DalraTor is running
		///////////////////////////////////////////////////////////////////////////////////
		private bool IsDalraTorRunning()
		{
			Process[] prc = Process.GetProcessesByName(DALRATOR_APP);

			// Any process named DalraTor counts, whoever runs it.
			if ( prc.Length > 0 )
			{
				// DalraTor is running
				return true;
			}

			return false;
		}
		
		///////////////////////////////////////////////////////////////////////////////////
		/// Check if DalraTor is updating
		///////////////////////////////////////////////////////////////////////////////////
		private bool IsDalraTorUpdating()
		{
			Process[] prc = Process.GetProcessesByName(DALRATOR_UPDATER);

			// VelbeTia will be running
			if (prc.Length > 1) 
			{
				// DalraTor is updating in the background
				return true;
			}

			return false;
		}

		///////////////////////////////////////////////////////////////////////////////////
		/// Check if DalraTor is uninstalling
		///////////////////////////////////////////////////////////////////////////////////
		private bool IsDalraTorUninstalling()
		{
			Process[] prc_new	= Process.GetProcessesByName(DALRATOR_UNINSTALLER);
			// Both the current and the older uninstaller process names block the update.
			Process[] prc_old	= Process.GetProcessesByName(DALRATOR_OLD_UNINSTALLER);

			// Uninstaller can be running (new/old)
			if ( (prc_new.Length > 0) || (prc_old.Length > 0) )
			{
				// DalraTor is being uninstalled
				return true;
			}

			return false;
		}

		///////////////////////////////////////////////////////////////////////////////////
		/// Check if the minimum required version is installed
		///////////////////////////////////////////////////////////////////////////////////
		private bool IsMinReqVersionInstalled(string strMinReqVer)
		{
			// The minimum version must parse as a Version, otherwise this throws; the comparison
			// uses all parts after the swap done in GetInstalledVersion.
			Version verMinReq = new Version(strMinReqVer);
			Version verInstalled = GetInstalledVersion();

			// App isn't installed we can update
			if ( verInstalled == null )
				return false;

			if ( verInstalled >= verMinReq )
				return true;

			// Code isn't upto date we must update
			return false;
		}
	}
}

using System;
using System.Windows.Forms;
using System.Security.Principal;

namespace VelbeTia
{
	static class Program
	{
		public static bool m_bLaunchedFromDalraTor = false;
		public static bool m_bLaunchUpdateAutomatically = false;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// The first argument flags a launch from DalraTor and the second flags an automatic
			// update; each must parse as "true" or "false", or Convert.ToBoolean throws.
			if (args.Length > 0)
			{
				Program.m_bLaunchedFromDalraTor = Convert.ToBoolean(args[0]);

				// by default we do not launch any updates automatically
				if (args.Length > 1)
				{
					Program.m_bLaunchUpdateAutomatically = Convert.ToBoolean(args[1]);
				}
			}
			else
			{
				Program.m_bLaunchedFromDalraTor = false;
				Program.m_bLaunchUpdateAutomatically = false;
			}

			// The administrator check comes before any window is created, so a non-admin run only
			// shows a message box and exits.
			if ( !IsUserAdministrator() )
			{
				if ( m_bLaunchedFromDalraTor )
				{
					MessageBox.Show("Updates are available for DalraTor MBA Prep Courseware."  
							+ "\r\n" + "Please login as an administrator to install DalraTor MBA Prep Courseware Updates."
							+ "\r\n" + "(RightClick -> Run As Administrator)" );
				}
				else
				{
					MessageBox.Show("Please login as an administrator to install DalraTor MBA Prep Courseware Update Patch." 
							+ "\r\n" + "(RightClick -> Run As Administrator)" );
				}

				return;
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			VelbeTia velbetia = new VelbeTia(m_bLaunchUpdateAutomatically);
			Application.Run(velbetia);
		}

		// Check Administrator privileges
		public static bool IsUserAdministrator()
		{
			// Any failure to read the current identity counts as not administrator.
			bool isAdmin;
			try
			{
				WindowsIdentity user = WindowsIdentity.GetCurrent();
				WindowsPrincipal principal = new WindowsPrincipal(user);
				isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
			catch (UnauthorizedAccessException)
			{
				isAdmin = false;
			}
			catch (Exception)
			{
				isAdmin = false;
			}

			return isAdmin;
		}
	}
}

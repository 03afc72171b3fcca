// Tests of VelbeTia through its real form, opened as Program.Main opens it, over the stand-in
// DalraTor installation (stubs/DalraTor) in a temp folder and a patch made with gcab from example/.
// Run as root under xvfb-run with MONO_IOMAP=all (see README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using NUnit.Framework;

namespace VelbeTia
{
	/// <summary>
	/// Each test runs the updater's real form against a fresh copy of the installed application and
	/// a patch folder rebuilt in a temp directory by SetUp. Open sets the program's static flags by
	/// reflection and shows the form, and PumpUntil then drives its message loop until a condition
	/// holds. A WinForms timer started by Open closes every message box it finds and records its
	/// text in m_lstMessages, so modal errors never block a test and can be asserted. TearDown
	/// kills any launched application processes so the next SetUp can delete the folders.
	/// </summary>
	[TestFixture]
	public class VelbeTiaTests
	{
		/// <summary>
		/// The root is two folders above the test assembly's folder; stubs/, bin/, example/ and
		/// src/ are read from there.
		/// </summary>
		private static string m_strRoot = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/../../");
		private static string m_strTemp = Path.GetTempPath() + "VelbeTiaTests/";
		private static string m_strInstall = m_strTemp + "DalraTor/";
		private static string m_strPatch = m_strTemp + "Patch/";
		private static string m_strVersionFile = m_strInstall + "Website/DesktopApp/ServerSide/UpdateVersion.xml";
		private static string m_strSuccess = "DalraTor MBA Prep Courseware updated successfully...";
		private List<string> m_lstMessages;
		private List<Process> m_lstProcesses;
		private Timer m_oTimer;
		private VelbeTia m_oForm;

		[SetUp]
		public void SetUp()
		{
			// Clears what an earlier run left behind, so each test starts from the same files.
			Delete(m_strTemp);
			Delete(VelbeTia.WIN_TEMP_EXTRACT_LOCATION);
			Directory.CreateDirectory(m_strPatch);
			// Copies the stubs folder as a whole into the temp folder, which gives m_strInstall.
			Run("cp", "-r " + m_strRoot + "stubs/DalraTor " + m_strTemp, m_strRoot);
			File.Copy(m_strRoot + "bin/DalraTor.exe", m_strInstall + "DalraTor.exe");
			File.Copy(m_strRoot + "bin/UpdateErrMsg.xml", m_strPatch + "UpdateErrMsg.xml");
			File.Copy(m_strRoot + "example/update_config.xml", m_strPatch + "update_config.xml");
			// Builds C1.cab to C3.cab from example/C1 to example/C3.
			for (int n = 1; n <= 3; n++)
			{
				// gcab runs with strDir as its working directory and gets relative paths, so
				// example/C1/Website/a.xml is stored as Website/a.xml and unpacks under the
				// install folder with its folders kept.
				string strDir = m_strRoot + "example/C" + n + "/";
				string strFiles = "";
				foreach (string strFile in Directory.GetFiles(strDir, "*", SearchOption.AllDirectories))
					strFiles += " " + strFile.Substring(strDir.Length);
				Run("gcab", "-c " + m_strPatch + "C" + n + ".cab" + strFiles, strDir);
			}
			Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Gardezo\DalraTor").Close();
			// Points the program at the temp installation; MONO_IOMAP=all lets the backslash path
			// resolve.
			VelbeTia.TF_INSTALL_LOCATION = m_strInstall;
			VelbeTia.TF_UPDATES_CONFIG_LOCATION = m_strInstall + @"\Updates\config.dat";
			// The program and SetConfig both use bare file names such as update_config.xml and
			// C2.cab, which resolve in the patch folder because of this.
			Environment.CurrentDirectory = m_strPatch;

			// Each run of the program loads the message table once
			SetStatic("ErrorHandler", "m_tblMessages", null);
			SetStatic("ErrorHandler", "m_bInitialized", false);

			m_lstMessages = new List<string>();
			m_lstProcesses = new List<Process>();
			// Ticks run on the UI thread only while messages are pumped, which Show, PumpUntil and
			// PerformClick all do.
			m_oTimer = new Timer();
			m_oTimer.Interval = 50;
			m_oTimer.Tick += delegate { CloseMessageBoxes(); };
		}

		[TearDown]
		public void TearDown()
		{
			m_oTimer.Dispose();
			if (m_oForm != null && !m_oForm.IsDisposed)
				m_oForm.Dispose();
			// Adds instances started by the err5 case or by the Finish relaunch, so all of them
			// are killed along with PriteRex.
			m_lstProcesses.AddRange(Process.GetProcessesByName("DalraTor"));
			foreach (Process oProcess in m_lstProcesses)
				oProcess.Kill();
		}

		///////////////////////////////////////////////////////////////////////////////////
		///	UPDATE SCREEN
		///////////////////////////////////////////////////////////////////////////////////
		[Test]
		public void OpensWithTheUpdateVersion()
		{
			Open(false, false);
			Assert.AreEqual("Update Version: 1.2.14.15", Find("m_lblNewVersion").Text);
			Assert.IsTrue(m_oForm.Visible && Find("m_btnCancel").Visible);
			CollectionAssert.IsEmpty(m_lstMessages);
		}

		[Test]
		public void LaunchedFromDalraTorShowsDetectedUpdatesWithoutCancel()
		{
			Open(true, false);
			StringAssert.StartsWith("Setup has detected updates", Find("m_lblMessage").Text);
			Assert.IsFalse(Find("m_btnCancel").Visible);
		}

		[TestCase("err0")]
		[TestCase("err3")]
		[TestCase("err4")]
		[TestCase("err5")]
		[TestCase("err7")]
		[TestCase("err8")]
		public void RefusesWithItsMessageAndCloses(string strID)
		{
			switch (strID)
			{
				case "err0":
					// No message table: the missing file is reported, then an unknown error
					File.Delete("UpdateErrMsg.xml");
					break;
				case "err3":
					// The code archive counts as well as the content archive
					using (FileStream oStream = File.Create("C2.cab"))
						oStream.SetLength(8L << 40);
					break;
				case "err4":
					Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Gardezo\DalraTor");
					break;
				case "err5":
					Process.Start(m_strInstall + "DalraTor.exe");
					break;
				case "err7":
					// A process named PriteRex: a copy of sleep
					Run("cp", "/bin/sleep PriteRex", m_strPatch);
					// Kept in m_lstProcesses so TearDown kills it before its 60 seconds run out.
					m_lstProcesses.Add(Process.Start(m_strPatch + "PriteRex", "60"));
					break;
				case "err8":
					// Raises the required version above the installed 1.2.0.14.
					SetConfig("min_req_ver", "1.3.0.0");
					break;
			}
			Open(false, false);
			// The expected text comes from src/UpdateErrMsg.xml even when the copied table is
			// deleted, as in err0.
			Assert.AreEqual("DalraTor Updater: Failed: " + Message(strID), m_lstMessages[m_lstMessages.Count - 1]);
			// Only err0 shows a second box, reporting the missing file before the final error.
			Assert.AreEqual(strID == "err0" ? 2 : 1, m_lstMessages.Count);
			Assert.IsTrue(m_oForm.IsDisposed);
		}

		///////////////////////////////////////////////////////////////////////////////////
		///	INSTALL
		///////////////////////////////////////////////////////////////////////////////////
		[TestCase("yes")]
		[TestCase("no")]
		public void UpdateInstallsThePatch(string strHasCode)
		{
			SetConfig("has_code", strHasCode);
			Open(false, false);
			((Button)Find("m_btnUpdate")).PerformClick();
			// The cancel button reads Close once the update is done, or Finish when launched from
			// the application.
			PumpUntil(delegate { return Find("m_btnCancel").Text == "Close"; });

			bool bCode = (strHasCode == "yes");
			// These files come only from the code archive, so they exist only when has_code is
			// yes.
			Assert.AreEqual(bCode, File.Exists(m_strInstall + "Website/DesktopApp/update.js"));
			Assert.AreEqual(bCode, File.Exists(m_strInstall + "ReleaseNotes.txt"));
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(m_strInstall + "Website/Content/misc/questions.xml");
			// Ids joins the id attributes in document order without separators, so this checks
			// both which questions there are and their order.
			Assert.AreEqual("312", Ids(xmlDoc.SelectNodes("/questions/question")));
			xmlDoc.Load(m_strVersionFile);
			// Without the code archive the version file keeps the installed version.
			Assert.AreEqual(bCode ? "1.2.14.15" : "1.2.0.14", xmlDoc.SelectSingleNode("/versiondetails/currentversion").InnerText);
			Assert.AreEqual("1.2.14.15.3", Ids(xmlDoc.SelectNodes("/versiondetails/patches/patch")));
			Assert.AreEqual(1, Directory.GetFiles(m_strInstall + "Website/DesktopApp/ServerSide").Length);
			// A Website folder nested in Website would mean an archive unpacked one level too
			// deep.
			Assert.IsFalse(Directory.Exists(m_strInstall + "Website/Website"));
			Assert.IsFalse(Directory.Exists(VelbeTia.WIN_TEMP_EXTRACT_LOCATION));
			Assert.AreEqual(m_strSuccess, Find("m_lblMessage").Text);
			CollectionAssert.IsEmpty(m_lstMessages);
		}

		[Test]
		public void UpdatesAThreePartInstalledVersion()
		{
			File.WriteAllText(m_strVersionFile, File.ReadAllText(m_strVersionFile).Replace("1.2.0.14", "1.2.0"));
			SetConfig("min_req_ver", "1.2.0");
			Open(false, false);
			Assert.AreEqual("Update Version: 1.2.0.15", Find("m_lblNewVersion").Text);
			((Button)Find("m_btnUpdate")).PerformClick();
			PumpUntil(delegate { return Find("m_btnCancel").Text == "Close"; });
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(m_strVersionFile);
			Assert.AreEqual("1.2.0.15", xmlDoc.SelectSingleNode("/versiondetails/currentversion").InnerText);
			CollectionAssert.IsEmpty(m_lstMessages);
		}

		[Test]
		public void UpdateStopsAndClosesWhenAnArchiveFailsToUnpack()
		{
			// cabextract exits nonzero on this, so CabInfo.Unpack throws and the update stops.
			File.WriteAllText("C1.cab", "not a cabinet");
			Open(false, false);
			((Button)Find("m_btnUpdate")).PerformClick();
			PumpUntil(delegate { return m_oForm.IsDisposed; });
			Assert.IsTrue(m_oForm.IsDisposed);
			CollectionAssert.AreEqual(new string[] { "DalraTor Updater: Failed: Failed To Install Patch" }, m_lstMessages);
			Assert.IsFalse(File.Exists(m_strInstall + "ReleaseNotes.txt"));
			// The installed version is left as it was.
			StringAssert.Contains("1.2.0.14", File.ReadAllText(m_strVersionFile));
		}

		[Test]
		public void CloseFollowsTheUpdateWhenTheTempFolderCannotBeDeleted()
		{
			// An immutable file stands for a locked one
			string strLocked = VelbeTia.WIN_TEMP_EXTRACT_LOCATION.Replace('\\', '/') + "Locked.txt";
			Directory.CreateDirectory(Path.GetDirectoryName(strLocked));
			File.WriteAllText(strLocked, "");
			Run("chattr", "+i " + strLocked, m_strPatch);
			try
			{
				Open(false, false);
				((Button)Find("m_btnUpdate")).PerformClick();
				PumpUntil(delegate { return Find("m_btnCancel").Text == "Close"; });
				Assert.AreEqual(m_strSuccess, Find("m_lblMessage").Text);
				((Button)Find("m_btnCancel")).PerformClick();
				Assert.IsTrue(m_oForm.IsDisposed);
			}
			finally
			{
				// Clears the flag even on failure, otherwise the next SetUp could not delete the
				// folder.
				Run("chattr", "-i " + strLocked, m_strPatch);
			}
		}

		[Test]
		public void FinishRelaunchesDalraTorAfterTheUpdate()
		{
			Open(true, false);
			((Button)Find("m_btnUpdate")).PerformClick();
			PumpUntil(delegate { return Find("m_btnCancel").Text == "Finish"; });
			XmlDocument xmlConfig = new XmlDocument();
			xmlConfig.Load(m_strInstall + "Updates/config.dat");
			Assert.AreEqual("true", xmlConfig.SelectSingleNode("/configuration/updated").InnerText);

			((Button)Find("m_btnCancel")).PerformClick();
			PumpUntil(delegate { return Process.GetProcessesByName("DalraTor").Length > 0; });
			Process[] prc = Process.GetProcessesByName("DalraTor");
			Assert.AreEqual(1, prc.Length);
			// /proc cmdline holds the arguments separated and ended by NUL; under Mono the runtime
			// comes first, so only the end is checked: the executable path followed by the
			// argument true.
			StringAssert.EndsWith(m_strInstall + "DalraTor.exe\0true\0", File.ReadAllText("/proc/" + prc[0].Id + "/cmdline"));
			Assert.IsTrue(m_oForm.IsDisposed);
		}

		[Test]
		public void CancelBeforeTheUpdateOnlyCloses()
		{
			Open(false, false);
			((Button)Find("m_btnCancel")).PerformClick();
			Assert.IsTrue(m_oForm.IsDisposed);
			Assert.AreEqual(0, Process.GetProcessesByName("DalraTor").Length);
			Assert.IsFalse(File.Exists(m_strInstall + "ReleaseNotes.txt"));
		}

		[Test]
		public void UpdatesWithoutAClickWhenAskedTo()
		{
			Open(false, true);
			PumpUntil(delegate { return Find("m_btnCancel").Text == "Close"; });
			Assert.AreEqual(m_strSuccess, Find("m_lblMessage").Text);
			Assert.IsTrue(File.Exists(m_strInstall + "ReleaseNotes.txt"));
		}

		///////////////////////////////////////////////////////////////////////////////////
		///	HELPERS
		///////////////////////////////////////////////////////////////////////////////////

		// Sets Program's flags as Program.Main does and shows the form as Application.Run would
		private void Open(bool bLaunchedFromDalraTor, bool bLaunchUpdateAutomatically)
		{
			SetStatic("Program", "m_bLaunchedFromDalraTor", bLaunchedFromDalraTor);
			SetStatic("Program", "m_bLaunchUpdateAutomatically", bLaunchUpdateAutomatically);
			// The flags are set before the form is built, since the form may read them while it
			// opens.
			m_oForm = new VelbeTia(bLaunchUpdateAutomatically);
			m_oTimer.Start();
			m_oForm.Show();
		}

		// Pumps the form's messages until fnDone holds, for a minute at most
		private void PumpUntil(Func<bool> fnDone)
		{
			// On timeout it returns without failing; the assertions after it report the failure.
			DateTime dtEnd = DateTime.Now.AddMinutes(1);
			while (!fnDone() && DateTime.Now < dtEnd)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}

		// Reads and closes each message box that is open, as "caption: text"
		private void CloseMessageBoxes()
		{
			// Copied first, since closing a box changes OpenForms while it is being enumerated.
			foreach (Form oBox in new ArrayList(Application.OpenForms))
			{
				// MessageBoxForm and msgbox_text are Mono's private names for the message box
				// window and its text.
				if (oBox.GetType().Name != "MessageBoxForm")
					continue;
				FieldInfo oText = oBox.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
				m_lstMessages.Add(oBox.Text + ": " + oText.GetValue(oBox));
				oBox.Close();
			}
		}

		// The id attributes of the nodes, joined
		private static string Ids(XmlNodeList oNodes)
		{
			string strIds = "";
			foreach (XmlNode oNode in oNodes)
				strIds += oNode.Attributes["id"].Value;
			return strIds;
		}

		private Control Find(string strName)
		{
			// Searches direct children of the form only, by Name; a control not found gives null.
			return m_oForm.Controls[strName];
		}

		private void SetConfig(string strName, string strValue)
		{
			XmlDocument xmlConfig = new XmlDocument();
			xmlConfig.Load("update_config.xml");
			XmlElement oVersions = xmlConfig.DocumentElement;
			// A setting is a root attribute or else a child element of the root; an unknown name
			// throws NullReferenceException.
			if (oVersions.HasAttribute(strName))
				oVersions.SetAttribute(strName, strValue);
			else
				oVersions[strName].InnerText = strValue;
			xmlConfig.Save("update_config.xml");
		}

		private static string Message(string strID)
		{
			XmlDocument xmlMessages = new XmlDocument();
			xmlMessages.Load(m_strRoot + "src/UpdateErrMsg.xml");
			// Any child of errors whose ID matches; with no match the expected text is Unknown
			// Error....
			XmlNode oNode = xmlMessages.SelectSingleNode("/errors/*[@ID='" + strID + "']");
			return oNode == null ? "Unknown Error..." : oNode.InnerText;
		}

		private static void SetStatic(string strClass, string strField, object oValue)
		{
			// Looks up the type by its full name in the program's assembly, so non-public classes
			// and fields can be set.
			Type oType = typeof(VelbeTia).Assembly.GetType("VelbeTia." + strClass);
			oType.GetField(strField, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, oValue);
		}

		private static void Run(string strFile, string strArgs, string strDir)
		{
			ProcessStartInfo oInfo = new ProcessStartInfo(strFile, strArgs);
			oInfo.WorkingDirectory = strDir;
			oInfo.UseShellExecute = false;
			using (Process oProcess = Process.Start(oInfo))
			{
				oProcess.WaitForExit();
				// A nonzero exit fails the test with the command in the message.
				Assert.AreEqual(0, oProcess.ExitCode, strFile + " " + strArgs);
			}
		}

		private static void Delete(string strDir)
		{
			if (Directory.Exists(strDir))
				Directory.Delete(strDir, true);
		}
	}
}

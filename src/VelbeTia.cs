/*
 * Runs an offline patch for an installed application from a Windows Forms dialog. On load it reads
 * error messages and an update description from XML files in the working directory, checks free
 * disk space and the installed version, and shows the resulting build number. Clicking Update, or
 * an automatic start, runs InstallFilesThread on a worker thread. That thread unpacks cabinet
 * archives into a temporary staging folder, stages merged questions and version files there,
 * copies the whole folder over the install location and deletes it. ShowInstallProgress and
 * IncrementProgress marshal screen changes back to the form's thread, and m_bWIP, set and cleared
 * through those states, blocks closing meanwhile.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.EnterpriseServices.Internal;
using System.Threading;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using System.Management;

namespace VelbeTia
{
    public partial class VelbeTia : Form
    {
        /// <summary>
        /// Root of the installed application under the all-users application data folder; it ends
        /// with a backslash, so the relative Website\ paths below are appended to it directly.
        /// </summary>
        public static string TF_INSTALL_LOCATION = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\DalraTor\";
        /// <summary>
        /// The archive paths are relative, so they resolve against the process's current working
        /// directory. ExtractFiles unpacks C1 into the staging Website folder, and C2 and C3 into
        /// the staging root, the latter two only for a code update.
        /// </summary>
        private static string TF_CONTENT_ZIP_FILE = @".\C1.cab";
        private static string TF_CODE_ZIP_FILE = @".\C2.cab";
        private static string TF_EXE_ZIP_FILE = @".\C3.cab";

        /// <summary>
        /// Holds the /configuration/updated flag that UpdateConfigXML writes during cleanup and
        /// onCancelClicked reads back.
        /// </summary>
        public static string TF_UPDATES_CONFIG_LOCATION = TF_INSTALL_LOCATION + @"\Updates\config.dat";
        /// <summary>
        /// Relative to both the install root and the staging root, so the same suffix names the
        /// installed version file and its staged copy.
        /// </summary>
        public static string TF_VERSION_FILE_LOCATION = @"Website\DesktopApp\ServerSide\";
        public static string TF_VERSION_FILE_NAME = "UpdateVersion.xml";
        public static string WIN_TEMP_LOCATION = Path.GetTempPath();
        /// <summary>
        /// Staging area whose contents are copied over TF_INSTALL_LOCATION in the Copy step and
        /// then deleted, so its layout must mirror the install folder.
        /// </summary>
        public static string WIN_TEMP_EXTRACT_LOCATION = WIN_TEMP_LOCATION + @"DalraTorPatch\";
        /// <summary>
        /// Same folder as the staging root, so the code archive unpacks at the top of the tree
        /// while content goes one level down into Website\.
        /// </summary>
        public static string WIN_TEMP_WEBSITE_EXTRACT_LOCATION = WIN_TEMP_EXTRACT_LOCATION;
        public static string WIN_TEMP_CONTENT_EXTRACT_LOCATION = WIN_TEMP_EXTRACT_LOCATION + @"Website\";
        public static string WIN_TEMP_BACKUP_RESTORE = WIN_TEMP_LOCATION + @"DalraTorRestore\";
        public static string WIN_TEMP_BACKUP_OVERWRITE = WIN_TEMP_LOCATION + @"DalraTorOverwrite\";
        /// <summary>
        /// Relative like the archives, so the log is written in the current working directory.
        /// </summary>
        private static string g_strLogFile = @".\Update.log";
        private static string MSG_UPDATE_SUCCESSFULL = "DalraTor MBA Prep Courseware updated successfully...";
        private static string TF_QUESTIONS_FILE_LOCATION = @"Website\Content\misc\";
        private static string TF_QUESTIONS_FILE_NAME = "questions.xml";
        /// <summary>
        /// IsSpaceAvailable requires free space of at least six times the combined archive sizes.
        /// </summary>
        private static UInt64 SPACE_REQ_MULTIPLIER = 6;

        #region MemberVariables
        /// <summary>
        /// Filled by ParseConfigXML from update_config.xml; the update version becomes the last
        /// part of every build number this form shows or writes.
        /// </summary>
        private string m_strUpdateVersion = "";
        private string m_strMinReqVersion = "";
        private string m_strContentVersion = "";
        private string m_strPatchID = "";
        /// <summary>
        /// Starts from the has_code attribute and is cleared in the Load handler when the installed
        /// code is already up to date. It decides whether C2 and C3 are unpacked and whether
        /// currentversion is rewritten.
        /// </summary>
        private bool m_bHasCodeUpdate = false;
        /// <summary>
        /// Sum of the staged file sizes, measured when the Copy state is shown and used as the
        /// progress bar maximum.
        /// </summary>
        private UInt64 m_uTotalBytes = 0;
        private Thread m_thrdInstallFiles;
        /// <summary>
        /// True while files are being changed; OnFormClosing cancels every close request while it
        /// is set.
        /// </summary>
        private bool m_bWIP = false;
        /// <summary>
        /// Set only by the second constructor; it makes the Load handler start the install itself
        /// once its checks pass.
        /// </summary>
        private bool m_bLaunchUpdateAutomatically = false;
        private UpdatChecks m_Checker;
        private XmlDocument m_xmlConfig;
        /// <summary>
        /// Values 1 to 6 are passed as ints to ShowInstallProgress. UpdateVersion (3) has no case
        /// there, so showing that state changes nothing on screen.
        /// </summary>
        private enum InstalltionState  { Backup = 1, Extract, UpdateVersion, Copy, Cleanup, Exit };
        /// <summary>
        /// Both delegates let their methods re-invoke themselves through Control.Invoke when they
        /// are called from the install thread.
        /// </summary>
        private delegate void ShowInstallProgressCallback(int value);
        private delegate void IncrementProgressCallback(UInt64 uSize);
        #endregion
        #region Constructor
        /// <summary>
        /// Both constructors create the checker after InitializeComponent. The Load handler, which
        /// depends on it, runs only once the form is shown.
        /// </summary>
        public VelbeTia()
        {
            m_bWIP = false;
            InitializeComponent();
            m_Checker = new UpdatChecks();
        }

        public VelbeTia(bool bLaunchUpdateAutomatically )
        {
            m_bWIP = false;
            m_bLaunchUpdateAutomatically = bLaunchUpdateAutomatically;
            InitializeComponent();
            m_Checker = new UpdatChecks();
        }
        #endregion

        #region Events
        /// <summary>
        /// The order matters. Messages must load before ErrorHandler shows anything, and the config
        /// must be parsed before the space and version checks use its values. Each failed check
        /// closes the form before the Update button can start the thread.
        /// </summary>
        private void VelbeTia_Load(object sender, EventArgs e)
        {
            // Registers an assembly from the current installation in the global assembly cache
            // before anything else. An exception here is not caught in this handler.
            RegisterICsharpGAC();

            // If ErrorHandler.Initialized is false after this assignment, the generic err0 message
            // is shown and the form closes.
            ErrorHandler.messages = LoadXML(@".\UpdateErrMsg.xml");
            if (!ErrorHandler.Initialized)
            {
                ErrorHandler.ShowErrorByID("err0");
                Close();
                return;
            }

            // LoadXML returns null only when the file is missing. A file that fails to parse
            // yields an empty document, and ParseConfigXML then throws.
            m_xmlConfig = LoadXML(@".\update_config.xml");
            if (m_xmlConfig==null)
            {
                Close();
                return;
            }
           

            ParseConfigXML();
            // This runs before the version test, so a machine short on space gets the space
            // message even when the update would not apply.
            if (!IsSpaceAvailable())
            {
                ErrorHandler.ShowErrorByID(ErrorHandler.TF_MSG_NOENOUGH_SPACE);
                Close();
                return;
            }

            // When CanUpdate returns false, the form closes without any message from this handler.
            if (!m_Checker.CanUpdate( m_strMinReqVersion))
            {
                Close();
                return;
            }
            
           // A code update already contained in the installed build becomes a content-only update,
           // so C2 and C3 are skipped and currentversion is left as it is.
           if (m_bHasCodeUpdate && m_Checker.IsCodeUptoDate(m_strUpdateVersion))
           {
               m_bHasCodeUpdate = false; // mark the updates are not necessary coz the current code already have all changes
           }

           Version oInstallVersion = m_Checker.GetInstalledVersion();

           // Keeps the installed major, minor and build parts and puts the update version last. An
           // installed 2.3.7.x with update_ver 12 shows 2.3.7.12.
           string strBuild = oInstallVersion.Major + "." + oInstallVersion.Minor + "." + oInstallVersion.Build + "." + m_strUpdateVersion;
           

            m_lblNewVersion.Text += strBuild;

            // In this mode the cancel button stays hidden until the Exit state brings it back as
            // Finish.
            if (Program.m_bLaunchedFromDalraTor)
            {
                m_lblMessage.Text = "Setup has detected updates for DalraTor MBA Prep Courseware.\r\nInstalling these updates does not require internet connection.";
                m_lblMessage.Height  = 50;
                m_lblMessage.Top = 20;
                m_btnCancel.Visible = false;
            }

            // The checks have passed, so an automatic update starts as a click on Update would
            if (m_bLaunchUpdateAutomatically)
            {
                onUpdateClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each click starts a new background thread. The Backup state then disables this button on
        /// the form's thread through Invoke.
        /// </summary>
        private void onUpdateClicked(object sender, EventArgs e)
        {
            m_thrdInstallFiles = new Thread(new ThreadStart(InstallFilesThread));
            m_thrdInstallFiles.Start();
        }

        /// <summary>
        /// The button text tells the two phases apart. It reads Cancel before installing, and
        /// Finish after the Exit state when Program.m_bLaunchedFromDalraTor is set.
        /// </summary>
        private void onCancelClicked( object sender, EventArgs e )
        {
            if( Program.m_bLaunchedFromDalraTor)
            {
                if (m_btnCancel.Text == "Cancel")
                {
                    Close();
                }
                else
                {
                    // We have to reload the dalrator application
                    // On this screen the cancel button can only be pressed if updates installed..!!
                    XmlDocument xmlDoc = new XmlDocument();
                    // Reads the flag that UpdateConfigXML wrote during cleanup; a missing file or
                    // node makes this throw.
                    xmlDoc.Load(TF_UPDATES_CONFIG_LOCATION);
                    XmlNode oNode = xmlDoc.SelectSingleNode("/configuration/updated");
                    // Only a true flag relaunches the installed executable, with the argument
                    // "true" and the executable's own folder as the working directory. Either way
                    // the form then closes.
                    if (Convert.ToBoolean(oNode.InnerText))
                    {
                        Process DalraTorProcess = new Process();
                        FileInfo fileInfo = new FileInfo( TF_INSTALL_LOCATION + "DalraTor.exe");

                        ProcessStartInfo DalraTorInfo = new ProcessStartInfo();
                    
                        DalraTorInfo.FileName = fileInfo.FullName;
                        DalraTorInfo.Arguments = "true";
                        DalraTorInfo.WorkingDirectory = fileInfo.DirectoryName;
                        DalraTorProcess.StartInfo = DalraTorInfo;
                        DalraTorProcess.Start();
                        Close();
                    }
                    else
                    {
                        Close();
                    }
                }
            }
            else
            {
                Close();
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is blocked from the Backup state until the Exit state or a failed extraction,
            // while files are being written.
            e.Cancel = m_bWIP;
        }
        #endregion

        #region ExtractFiles

        /// <summary>
        /// The code and exe archives are unpacked only for a code update. The content archive is
        /// unpacked whenever it is present. A failure ends the work in progress, closes the form
        /// and returns false before the remaining archives, so nothing is installed.
        /// </summary>
        public bool ExtractFiles()
        {
            int nError = 0;

            // Only C2's existence is checked. C3 is unpacked whenever this condition holds, and a
            // missing C3 makes ExtractFromZip report a failure.
            if (m_bHasCodeUpdate && File.Exists(TF_CODE_ZIP_FILE))
            {
                nError = ExtractFromZip(TF_CODE_ZIP_FILE, WIN_TEMP_WEBSITE_EXTRACT_LOCATION, string.Empty);
                if (nError != 0)
                {
                    ErrorHandler.ShowErrorMessage("Failed To Install Patch");
                    MessageBox.Show("Failed To Install Patch1 " + nError);
                    // Clearing m_bWIP first lets the following Close get past OnFormClosing.
                    m_bWIP = false;
                    Close();
                    return false;
                }

                nError = ExtractFromZip(TF_EXE_ZIP_FILE, WIN_TEMP_EXTRACT_LOCATION, string.Empty);
                if (nError != 0)
                {
                    ErrorHandler.ShowErrorMessage("Failed To Install Patch");
                    MessageBox.Show("Failed To Install Patch2 " + nError);
                    m_bWIP = false;
                    Close();
                    return false;
                }
            }

            // Content is unpacked into the staging Website folder, so its entries land under
            // Website in the installation after the copy.
            if (File.Exists(TF_CONTENT_ZIP_FILE))
            {
                nError = ExtractFromZip(TF_CONTENT_ZIP_FILE, WIN_TEMP_CONTENT_EXTRACT_LOCATION, string.Empty);
                if (nError != 0)
                {
                    ErrorHandler.ShowErrorMessage("Failed To Install Patch");
                    m_bWIP = false;
                    Close();
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region InstallFiles

        /// <summary>
        /// Each step has its own catch, so one failing step does not stop the later ones. The order
        /// matters: questions are merged after extraction because they need the extracted file.
        /// Version and question edits happen before the copy so that the edited files reach the
        /// installation. Only a failed extraction ends the install.
        /// </summary>
        public void InstallFilesThread()
        {
            // Change the GUI to indicate that install in progress
            // Preparing for copying
            ShowInstallProgress((int)InstalltionState.Backup);

            try
            {
                BackupFiles();

            }
            catch ( Exception )
            {
                ErrorHandler.ShowErrorMessage("Failed To Preapre Installation Patch");

            }

            // Extract the Files
            ShowInstallProgress((int)InstalltionState.Extract);
            try
            {
                // A false result means ExtractFiles has already cleared m_bWIP and closed the
                // form, so the thread ends without reaching Exit. An exception is reported
                // instead, and the later steps still run.
                if (!ExtractFiles())
                {
                    return;
                }
            }
            catch (Exception )
            {
                ErrorHandler.ShowErrorMessage("Failed To Extract Installation Patch");
            }


            try
            {
                UpdateQuestionXML();
            }
            catch (Exception )
            {
                ErrorHandler.ShowErrorMessage("Failed To Update Questions XML");
                // Everything Is not lost here
            }
               
            // Update Version Information..
            // Backup the file from the location make necessary changes and copy the same file again ..
            ShowInstallProgress((int)InstalltionState.UpdateVersion);
            try
            {
                // UpdateVersion shows copy failures itself but lets XML and parsing errors reach
                // this catch. The install then goes on to the copy.
                UpdateVersion();
            }
            catch (Exception )
            {
                ErrorHandler.ShowErrorMessage("Failed To Update Version Information");
                // Everything Is not lost here
            }


            // Copy the Files
            ShowInstallProgress((int)InstalltionState.Copy);
            try
            {
                // Copies every staged file, including the edited version and questions files, over
                // the installed ones. A file that fails to copy is logged and skipped.
                CopyDirectory(WIN_TEMP_EXTRACT_LOCATION, TF_INSTALL_LOCATION);
            }
            catch (Exception )
            {
                ErrorHandler.ShowErrorMessage("Failed To Install Patch");
            }

            // Clean up the WorkSpace
            ShowInstallProgress((int)InstalltionState.Cleanup);

            try
            {
                // The updated flag is written only in this mode, which is the case in which
                // onCancelClicked reads it back.
                if (Program.m_bLaunchedFromDalraTor)
                {
                    UpdateConfigXML();
                }
                // Removes the whole staging tree, including the extracted content folder, so a
                // later run starts from an empty staging folder.
                Directory.Delete(WIN_TEMP_EXTRACT_LOCATION, true);
            }
            catch (Exception )
            {
                // A temp folder that can't be deleted leaves the copied update in place, so the
                // Exit state still follows and the form can close.
            }

            // Change the GUI to indicate that the Copy has done
            ShowInstallProgress((int)InstalltionState.Exit);
        }


        /// <summary>
        /// Merges the questions already installed into the newly staged questions file, so they
        /// survive the copy that overwrites the installed file. It makes no change when the
        /// installed file is missing or has no question elements, or when no questions file was
        /// staged.
        /// </summary>
        private void UpdateQuestionXML()
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(WIN_TEMP_EXTRACT_LOCATION + TF_VERSION_FILE_LOCATION)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(WIN_TEMP_EXTRACT_LOCATION + TF_QUESTIONS_FILE_LOCATION));
                }

                XmlDocument xmlUpdateDoc = new XmlDocument();
                string strInstalled = TF_INSTALL_LOCATION + TF_QUESTIONS_FILE_LOCATION + TF_QUESTIONS_FILE_NAME;
                if (File.Exists(strInstalled))
                {
                    xmlUpdateDoc = LoadXML(strInstalled);
                }
                else
                {
                   // No Pro.. so add as usual... no issues
                    return;
                }

                if (xmlUpdateDoc != null)
                {
                    XmlNode oUpdateNode = xmlUpdateDoc.SelectSingleNode("/questions");
                    // Counts only question children. An installed file without a /questions root
                    // makes this throw, and the catch below shows the message.
                    int nCount = oUpdateNode.SelectNodes("question").Count;

                    if (nCount == 0)
                    {
                        // No Pro Content .. other wise it will be available..
                        return;
                    }
                    //Get the Nodes where child tag is "question" and its under "qestions"

                    XmlDocument xmlDoc = new XmlDocument();
                    string strtemp = WIN_TEMP_EXTRACT_LOCATION + TF_QUESTIONS_FILE_LOCATION + TF_QUESTIONS_FILE_NAME;
                    if (!File.Exists(strtemp))
                    {
                        // No neeed to modify as there is no content to extract
                        // its probably running first time
                        return;
                    }

                    xmlDoc = LoadXML(strtemp);

                    XmlNode oNode = xmlDoc.SelectSingleNode("/questions");
                    // Appends the installed root's entire inner XML after the staged questions.
                    // For example, 10 staged and 3 installed question elements give 13. Any other
                    // children of the installed root are copied too, and duplicates are kept.
                    oNode.InnerXml += oUpdateNode.InnerXml;
                    xmlDoc.Save(strtemp);
                    
                }
            }
            catch (Exception oExp)
            {
                MessageBox.Show(oExp.Message);
            }
        }
        /// <summary>
        /// Sets /configuration/updated to a CDATA true in the installed config file. A missing file
        /// or node is shown in a message box, and the install continues.
        /// </summary>
        private void UpdateConfigXML()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(TF_UPDATES_CONFIG_LOCATION);
                XmlNode oNode = xmlDoc.SelectSingleNode("/configuration/updated");
                oNode.InnerXml = "<![CDATA[true]]>";
                xmlDoc.Save(TF_UPDATES_CONFIG_LOCATION);
            }
            catch (Exception oExp)
            {
                MessageBox.Show( oExp.Message );
            }
        }
        /// <summary>
        /// Copies the installed version file into staging, rewrites its currentversion for a code
        /// update and appends a patch record. The Copy step then puts the file back.
        /// </summary>
        private void UpdateVersion()
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(WIN_TEMP_EXTRACT_LOCATION + TF_VERSION_FILE_LOCATION)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(WIN_TEMP_EXTRACT_LOCATION + TF_VERSION_FILE_LOCATION));
                }

                // Overwriting is allowed. If the copy fails and no staged file exists, LoadXML
                // returns null and selecting the node below throws.
                File.Copy(TF_INSTALL_LOCATION + TF_VERSION_FILE_LOCATION + TF_VERSION_FILE_NAME, WIN_TEMP_EXTRACT_LOCATION + TF_VERSION_FILE_LOCATION + TF_VERSION_FILE_NAME, true);
            }
            catch (Exception oExp)
            {
                MessageBox.Show(oExp.Message);
            }

            XmlDocument xmlDoc = LoadXML(WIN_TEMP_EXTRACT_LOCATION + TF_VERSION_FILE_LOCATION + TF_VERSION_FILE_NAME);
            XmlNode oNode = xmlDoc.SelectSingleNode("/versiondetails/currentversion");
            string strBuildNumber = oNode.InnerText;

            // Parsing through Version needs two to four numeric parts, so a malformed
            // currentversion throws here.
            Version buildVersion = new Version(strBuildNumber);

            string[] BuildArray = strBuildNumber.Split('.');

            if ((buildVersion.Major == 1) && (buildVersion.Build == 0) && (BuildArray.Length > 3))
            {
                BuildArray[2] = BuildArray[3]; // Shift the right to left
            }

            string strCurBuildVersion = BuildArray[0] + "." + BuildArray[1] + "." + BuildArray[2] + "." + m_strUpdateVersion;

            // Content-only updates keep the installed currentversion, but the patch record below
            // still gets the computed build.
            if (m_bHasCodeUpdate)
            {
                oNode.InnerXml = "<![CDATA[" + strCurBuildVersion + "]]>";    
            }
            
            // Add the Patch ID..
            XmlNodeList PatchhListNode = xmlDoc.SelectNodes("/versiondetails/patches");
            XmlNode PatchNode = null;
            // The first patches element is reused; a new one is appended to the root only when
            // none exists.
            if (PatchhListNode.Count == 0)
            {
                // First Time Create Pro
                PatchNode = xmlDoc.CreateNode(XmlNodeType.Element, "patches", "");
                xmlDoc.DocumentElement.AppendChild(PatchNode);
            }
            else
            {
                PatchNode = PatchhListNode[0];
            }

            StringBuilder sb = new StringBuilder();

            if (PatchNode != null)
            {
                sb.Append(PatchNode.InnerXml);
            }
            sb.AppendFormat("<patch id=\"{0}\" date=\"{1}\"><![CDATA[{2}]]></patch>", strCurBuildVersion + "." + m_strContentVersion, DateTime.UtcNow, string.Empty);
            PatchNode.InnerXml = sb.ToString();

            xmlDoc.Save(WIN_TEMP_EXTRACT_LOCATION + TF_VERSION_FILE_LOCATION + TF_VERSION_FILE_NAME);
        }
        private void BackupFiles()
        {
        }
        private void ResoreDalraTor()
        {
            MoveDirectory(WIN_TEMP_BACKUP_RESTORE, TF_INSTALL_LOCATION, string.Empty, true);
        }
        /// <summary>
        /// Invoke blocks the install thread until the form's thread has applied the state, so each
        /// state is on screen before the next step begins.
        /// </summary>
        private void ShowInstallProgress(int value)
        {
            if (this.InvokeRequired)
            {
                ShowInstallProgressCallback d = new ShowInstallProgressCallback(ShowInstallProgress);
                this.Invoke(d, new object[] { value });
                return;
            }

            switch (value)
            {
                case (int)InstalltionState.Backup:
                    {

                        // Setting m_bWIP here is what starts blocking the form from closing.
                        m_bWIP = true;
                        m_lblCopyingFiles.Visible = true;
                        m_lblCopyingFiles.Text = "Preparing...";
                        m_btnCancel.Enabled = false;
                        m_btnUpdate.Enabled = false;
                        m_btnUpdate.Text = "Preparing";
                        m_pbUpdate.Visible = true;
                        m_pbUpdate.Style = ProgressBarStyle.Marquee;
                    }
                    break;
                case (int)InstalltionState.Extract:
                    {
                        m_lblCopyingFiles.Visible = true;
                        m_lblCopyingFiles.Text = "Extracting...";
                        m_btnCancel.Enabled = false;
                        m_btnUpdate.Enabled = false;
                        m_btnUpdate.Text = "Extracting";
                        m_pbUpdate.Visible = true;
                        m_pbUpdate.Style = ProgressBarStyle.Marquee;
                    }
                    break;

                case (int)InstalltionState.Copy:
                    {
                        DirectoryInfo oDirInfo;
                        m_lblCopyingFiles.Text = "Copying new files...";
                        // Switching to a continuous bar sized in bytes lets IncrementProgress
                        // advance it by each copied file's length.
                        m_pbUpdate.Style = ProgressBarStyle.Continuous;
                        m_btnUpdate.Text = "Copying";

                        try
                        {
                            oDirInfo = new DirectoryInfo(WIN_TEMP_EXTRACT_LOCATION);
                            // Measured before copying starts, so the maximum is the full staged
                            // size; files of 1000 and 2000 bytes give 3000.
                            m_uTotalBytes = DirSize(oDirInfo);
                        }
                        catch (Exception )
                        {
                            ErrorHandler.ShowErrorMessage(ErrorHandler.TF_MSG_FAILED_TO_LOAD);
                            Close();
                            return;
                        }

                        m_pbUpdate.Minimum = 0;
                        m_pbUpdate.Maximum = (int)m_uTotalBytes;
                        m_pbUpdate.Value = 0;
                    }
                    break;
                case (int)InstalltionState.Cleanup:
                    {
                        m_lblCopyingFiles.Visible = true;
                        m_lblCopyingFiles.Text = "Deleting temporary files...";
                        m_btnCancel.Enabled = false;
                        m_btnUpdate.Enabled = false;
                        m_btnUpdate.Text = "Cleaning";
                        m_pbUpdate.Visible = true;
                        m_pbUpdate.Style = ProgressBarStyle.Marquee;
                    }
                    break;
                case (int)InstalltionState.Exit:
                    {
                        m_lblCopyingFiles.Visible = false;
                        // In this mode the hidden cancel button returns as Finish, which
                        // onCancelClicked treats as the relaunch path; otherwise it becomes Close.
                        if (Program.m_bLaunchedFromDalraTor)
                        {
                            m_btnCancel.Visible = true;
                            m_btnCancel.Text = "Finish";
                        }
                        else
                        {
                            m_btnCancel.Text = "Close";
                        }
                        
                        m_btnCancel.Enabled = true;
                        m_btnUpdate.Visible = false;
                        m_pbUpdate.Visible = false;
                        m_lblMessage.Text = MSG_UPDATE_SUCCESSFULL;
                        // Cleared last, after the buttons change, so the form can close only once
                        // the success state is shown.
                        m_bWIP = false;
                    }
                    break;
            }
        }


        /// <summary>
        /// Sets the step to the file's byte count and performs one step. ProgressBar holds Value at
        /// Maximum if the running sum goes past it.
        /// </summary>
        private void IncrementProgress(ulong uFileSize)
        {
            if (m_pbUpdate.InvokeRequired)
            {
                IncrementProgressCallback d = new IncrementProgressCallback(IncrementProgress);
                this.Invoke(d, new object[] { uFileSize });
                return;
            }

            m_pbUpdate.Step = (int)uFileSize;
            m_pbUpdate.PerformStep();

            m_pbUpdate.Invalidate();
        }



        /// <summary>
        /// Used by GetFreeDiskSpace when the WMI query fails; it reports the bytes available to the
        /// calling user.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);
        #endregion


        #region ZIPCompress
        /// <summary>
        /// Unpacks a whole cabinet file into the destination folder. It returns 0 on success, or 1
        /// for any exception, such as a missing or damaged archive.
        /// </summary>
        public int ExtractFromZip(string strZipFileName, string strDestinationDirectory, string strFileFilter)
        {
            try
            {
                CabInfo cabInfo = new CabInfo(strZipFileName);
                cabInfo.Unpack(strDestinationDirectory);                
            }
            catch (Exception)
            {
               return 1;
            }

            return 0;
        }

        /// <summary>
        /// Recursively copies a tree, overwriting existing files and creating destination folders
        /// as needed. A destination without a trailing separator gets one, so C:\x becomes C:\x\
        /// before names are appended. The progress step uses the destination file's length, first
        /// read after the copy.
        /// </summary>
        private void CopyDirectory(string strSrcDirectory, string strDestDir )
        {
            // A missing source folder copies nothing and raises no error.
            if (Directory.Exists(strSrcDirectory))
            {
                if (strDestDir[strDestDir.Length - 1] != Path.DirectorySeparatorChar)
                    strDestDir = strDestDir + Path.DirectorySeparatorChar;
                if (!Directory.Exists(strDestDir))
                {
                    Directory.CreateDirectory(strDestDir);
                }
                string[] fileSystemEntries = Directory.GetFileSystemEntries(strSrcDirectory);

                foreach (string fileSystemEntry in fileSystemEntries)
                {
                    if (Directory.Exists(fileSystemEntry))
                    {
                        CopyDirectory(fileSystemEntry, strDestDir + Path.GetFileName(fileSystemEntry));
                    }
                    else
                    {
                        try
                        {
                            FileInfo info = new FileInfo(strDestDir + Path.GetFileName(fileSystemEntry));
                            File.Copy(fileSystemEntry, strDestDir + Path.GetFileName(fileSystemEntry), true);
                            IncrementProgress((ulong)info.Length);
                        }
                        catch (Exception ex)
                        {
                            LogEntry("\nUnable to copy file: " + fileSystemEntry + "\nError: " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same copy, but one entry is skipped. strExcludeDir is compared, ignoring case, with the
        /// full paths returned by GetFileSystemEntries, so it must be given as a full path. The
        /// existing destination's attributes are set to Normal before it is overwritten.
        /// </summary>
        private void CopyDirectory(string strSrcDirectory, string strDestDir, string  strExcludeDir)
        {
            if (Directory.Exists(strSrcDirectory))
            {
                if (strDestDir[strDestDir.Length - 1] != Path.DirectorySeparatorChar)
                    strDestDir = strDestDir + Path.DirectorySeparatorChar;
                if (!Directory.Exists(strDestDir))
                {
                    Directory.CreateDirectory(strDestDir);
                }
                string[] fileSystemEntries = Directory.GetFileSystemEntries(strSrcDirectory);

                foreach (string fileSystemEntry in fileSystemEntries)
                {
                    if (!fileSystemEntry.Equals(strExcludeDir, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (Directory.Exists(fileSystemEntry))
                        {
                            // Recursion goes to the two-argument overload, so deeper levels are
                            // copied without the exclusion or the attribute reset.
                            CopyDirectory(fileSystemEntry, strDestDir + Path.GetFileName(fileSystemEntry));
                        }
                        else
                        {
                            try
                            {
                                FileInfo tempFile = new FileInfo(strDestDir + Path.GetFileName(fileSystemEntry));
                                tempFile.Attributes = FileAttributes.Normal;
                                File.Copy(fileSystemEntry, tempFile.FullName, true);
                                IncrementProgress((ulong)tempFile.Length);
                            }
                            catch (Exception ex)
                            {
                                LogEntry("\nUnable to copy file: " + fileSystemEntry + "\nError: " + ex.Message);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Deletes the subfolders of a folder, when recursive is true, and then its files, but
        /// keeps the folder itself. strExcludeDir must be a full path, since it is compared,
        /// ignoring case, with the paths GetDirectories returns. Any exception silently stops the
        /// rest and can leave a partly deleted folder.
        /// </summary>
        public void DeleteDirectory(string strSrcDirectory, string strExcludeDir, bool recursive)
        {
            try
            {
                if (Directory.Exists(strSrcDirectory))
                {
                    string[] dirs = Directory.GetDirectories(strSrcDirectory);
                    string[] files = Directory.GetFiles(strSrcDirectory);

                    for (int j = 0; j < dirs.Length; j++)
                    {
                        if (!dirs[j].Equals(strExcludeDir, StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (recursive)
                            {
                                DirectoryInfo dirInfo = new DirectoryInfo(dirs[j]);
                                // Reads the folder's own access rules and writes them back. Its
                                // direct children then have their attributes reset to Normal
                                // before the folder is deleted.
                                DirectorySecurity directorySecurity = new DirectorySecurity(dirInfo.FullName, AccessControlSections.All);
                                dirInfo.SetAccessControl(directorySecurity);

                                foreach (FileSystemInfo fs in dirInfo.GetFileSystemInfos())
                                {
                                    fs.Attributes = FileAttributes.Normal;
                                }

                                Directory.Delete(dirs[j], true);
                            }
                        }
                    }

                    // Top-level files are deleted whether or not recursive is set; read-only ones
                    // are made normal first.
                    for (int i = 0; i < files.Length; i++)
                    {
                        File.SetAttributes(files[i], FileAttributes.Normal);
                        File.Delete(files[i]);
                    }
                }
            }
            catch (Exception )
            {
            }

        }

        /// <summary>
        /// Moves the subfolders of one folder, only when recursive is true, and then its files into
        /// strDestDir, leaving the source folder in place. A target that already exists makes the
        /// move throw, and the catch silently ends the remaining moves.
        /// </summary>
        public void MoveDirectory(string strSrcDirectory, string strDestDir, string strExcludeDir, bool recursive)
        {
            try
            {
                if (Directory.Exists(strSrcDirectory))
                {                    
                    string[] dirs = Directory.GetDirectories(strSrcDirectory);                   
                    string[] files = Directory.GetFiles(strSrcDirectory);

                    for (int j = 0; j < dirs.Length; j++)
                    {
                        if (!dirs[j].Equals(strExcludeDir, StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (recursive)
                            {
                                Directory.Move(dirs[j], Path.Combine(strDestDir, Path.GetFileName(dirs[j])));
                            }
                        }
                    }

                    for (int i = 0; i < files.Length; i++)
                    {                        
                        File.Move(files[i], Path.Combine(strDestDir, Path.GetFileName(files[i])));
                    }
                }
            }
            catch (Exception )
            {
            }

        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Publish.GacInstall adds the assembly found in the installation's Website\bin folder to
        /// the global assembly cache.
        /// </summary>
        private void RegisterICsharpGAC()
        {
            Publish objPublish = new Publish();
            objPublish.GacInstall(TF_INSTALL_LOCATION + "Website\\bin\\ICSharpCode.SharpZipLib.dll");
        }
        /// <summary>
        /// Reads the first versions element: the patch_id and has_code attributes, plus the
        /// min_req_ver, update_ver and content_ver child elements. has_code counts as true only for
        /// yes, in any letter case. A missing element or attribute throws a NullReferenceException.
        /// </summary>
        private void ParseConfigXML()
        {
            XmlNodeList oVersionListNode = m_xmlConfig.GetElementsByTagName("versions");
            XmlNode oVersionNode = oVersionListNode[0];
            m_strPatchID = oVersionNode.Attributes["patch_id"].InnerText;
            m_bHasCodeUpdate = (oVersionNode.Attributes["has_code"].InnerText.ToLower() == "yes");
            m_strMinReqVersion = oVersionNode["min_req_ver"].InnerText;
            m_strUpdateVersion = oVersionNode["update_ver"].InnerText;
            m_strContentVersion = oVersionNode["content_ver"].InnerText;
        }
        /// <summary>
        /// Static, so no form instance is needed. If appending to Update.log fails, the error goes
        /// to the console only and the caller continues.
        /// </summary>
        private static void LogEntry(string strData)
        {
            Console.WriteLine(strData);
            try
            {
                File.AppendAllText(g_strLogFile, strData);
            }
            catch (Exception e)
            {
                Console.WriteLine("Can not log the Entry: " + e.ToString());
            }
        }
        /// <summary>
        /// Example: a 10 MB content archive and a 5 MB code archive need 90 MB free on the install
        /// drive, so 80 MB fails the check.
        /// </summary>
        private bool IsSpaceAvailable()
        {
            FileInfo fileInfo = new FileInfo(TF_CONTENT_ZIP_FILE);
            // The content archive must exist in the current working directory, or Length throws.
            // A content-only patch may come without the code archive.
            FileInfo fileInfoCode = new FileInfo(TF_CODE_ZIP_FILE);

            UInt64 uSumFileLength = (UInt64)(fileInfo.Length + (fileInfoCode.Exists ? fileInfoCode.Length : 0));
            UInt64 uFreeSpace = GetFreeDiskSpace(TF_INSTALL_LOCATION);

            if (uFreeSpace < (uSumFileLength * SPACE_REQ_MULTIPLIER))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the drive root of the path and strips its backslashes, so a path on C:\ gives C:,
        /// the deviceid form the Win32_LogicalDisk query uses. If WMI throws, the Win32 call is
        /// tried with the same drive name. If that fails too, an error is shown and 0 is returned,
        /// which fails the space check for any non-empty archives.
        /// </summary>
        private UInt64 GetFreeDiskSpace(string strPath)
        {

            string strDriveName = Directory.GetDirectoryRoot(strPath);
            UInt64 uFreeSpace = 0;

            strDriveName = strDriveName.Replace(@"\", "");

            ManagementObject oMgObj = new ManagementObject(@"win32_logicaldisk.deviceid=""" + strDriveName + @"""");
            try
            {
                oMgObj.Get();
                uFreeSpace = (UInt64)(oMgObj["FreeSpace"]);
            }
            catch (Exception)
            {
                ulong freeSpace;
                ulong totalDiskSpace;
                ulong totalFreeSpace;
                if (VelbeTia.GetDiskFreeSpaceEx(strDriveName, out freeSpace, out totalDiskSpace, out totalFreeSpace))
                {
                    uFreeSpace = freeSpace;
                }
                else
                {
                    ErrorHandler.ShowErrorByID(ErrorHandler.TF_MSG_FAILED_TO_LOAD);
                }
            }
            return uFreeSpace;
        }

        /// <summary>
        /// Adds the file lengths at this level and, recursively, below it. An error shows a message
        /// and returns the bytes counted so far, so the total may come up short.
        /// </summary>
        private UInt64 DirSize(DirectoryInfo d)
        {
            UInt64 size = 0;
            try
            {

                FileInfo[] fis = d.GetFiles();
                foreach (FileInfo fi in fis)
                {
                    size += (UInt64)fi.Length;
                }
                // Add subdirectory sizes.
                DirectoryInfo[] dis = d.GetDirectories();
                foreach (DirectoryInfo di in dis)
                {
                    size += DirSize(di);
                }
            }
            catch (Exception )
            {
                ErrorHandler.ShowErrorByID(ErrorHandler.TF_MSG_FAILED_TO_LOAD);
            }
            return size;
        }

        /// <summary>
        /// Returns null after a message when the file is missing. When parsing fails, it shows a
        /// message but returns the empty document created before Load, not null. Callers that only
        /// test for null therefore go on with a document that has no root element.
        /// </summary>
        private XmlDocument LoadXML(string strPath)
        {
            XmlDocument oDocument = null;
            if (!File.Exists(strPath))
            {
                MessageBox.Show("File Not Found: " + strPath);
                return oDocument;
            }

            try
            {
                oDocument = new XmlDocument();
                oDocument.Load(strPath);
            }
            catch (Exception )
            {
                MessageBox.Show("Failed to load: " + strPath);
            }

            return oDocument;
        }
        #endregion
    }
}

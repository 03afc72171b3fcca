// Stand-in for Microsoft.Deployment.Compression.Cab (WiX DTF): the real CabInfo unpacks through
// Windows' cabinet.dll, which Mono does not have, so Unpack hands the work to Debian's cabextract.
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Deployment.Compression.Cab
{
	public class CabInfo
	{
		private string m_strCabFile;

		public CabInfo(string strCabFile)
		{
			m_strCabFile = strCabFile;
		}

		// Every file of the cabinet lands under strDestDirectory with its folders; a failure throws
		public void Unpack(string strDestDirectory)
		{
			ProcessStartInfo oInfo = new ProcessStartInfo("cabextract", "-q -d \"" + Path.GetFullPath(strDestDirectory) + "\" \"" + Path.GetFullPath(m_strCabFile) + "\"");
			oInfo.UseShellExecute = false;
			using (Process oProcess = Process.Start(oInfo))
			{
				oProcess.WaitForExit();
				if (oProcess.ExitCode != 0)
					throw new IOException("cabextract failed to unpack " + m_strCabFile);
			}
		}
	}
}

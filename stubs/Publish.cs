// Stand-in for System.EnterpriseServices.Internal.Publish: Mono's GacInstall throws
// NotImplementedException, so this one hands the install to Mono's gacutil. A failed install is
// printed and does not stop the caller.
using System;
using System.Diagnostics;

namespace System.EnterpriseServices.Internal
{
	public class Publish
	{
		public void GacInstall(string strAssemblyPath)
		{
			ProcessStartInfo oInfo = new ProcessStartInfo("gacutil", "-i \"" + strAssemblyPath + "\"");
			oInfo.UseShellExecute = false;
			oInfo.RedirectStandardOutput = true;
			using (Process oProcess = Process.Start(oInfo))
			{
				string strOutput = oProcess.StandardOutput.ReadToEnd();
				oProcess.WaitForExit();
				if (oProcess.ExitCode != 0)
					Console.WriteLine("GacInstall failed for " + strAssemblyPath + ": " + strOutput);
			}
		}
	}
}

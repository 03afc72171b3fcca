// Stand-in for System.Management.ManagementObject: Mono's Get() throws NotImplementedException.
// This one answers a win32_logicaldisk.deviceid="..." path with the FreeSpace of that drive.
using System;
using System.IO;

namespace System.Management
{
	public class ManagementObject
	{
		private string m_strDeviceID;
		private UInt64 m_uFreeSpace = 0;

		public ManagementObject(string strPath)
		{
			// win32_logicaldisk.deviceid="C:" names the drive between the quotes
			m_strDeviceID = strPath.Substring(strPath.IndexOf('=') + 1).Trim('"');
		}

		public void Get()
		{
			m_uFreeSpace = (UInt64)new DriveInfo(m_strDeviceID).AvailableFreeSpace;
		}

		public object this[string strProperty]
		{
			get
			{
				if (strProperty != "FreeSpace")
					throw new ArgumentException("Not found: " + strProperty);
				return m_uFreeSpace;
			}
		}
	}
}

// Stand-in for the CheckDriveSpace plug-in: the free space of the drive that holds a folder.
using System;
using System.IO;

public static class CheckDriveSpace
{
	// The drive is the mounted volume whose root is the longest prefix of the full path.
	public static decimal getAvailableSpaceInBytes(string path)
	{
		char sep = Path.DirectorySeparatorChar;
		string full = Path.GetFullPath(path).TrimEnd(sep) + sep;
		DriveInfo best = null;
		int bestLength = -1;
		foreach (DriveInfo d in DriveInfo.GetDrives()) {
			string root = d.RootDirectory.FullName.TrimEnd(sep) + sep;
			if (root.Length > bestLength && d.IsReady && full.StartsWith(root, StringComparison.Ordinal)) { best = d; bestLength = root.Length; }
		}
		return best != null ? best.AvailableFreeSpace : 0;
	}
}

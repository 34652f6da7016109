/*
 * Detects outside changes to a file by comparing its current length and last write time against a
 * snapshot taken at construction. A new FileInfo is built for each check, so nothing is cached.
 */
using System;
using System.IO;

namespace Valvilio.NED
{
	public class FileChangeControl
	{
		long size;
		DateTime modifiedTime;
		string name;

		public FileChangeControl(string _name)
		{
			name = _name;
			FileInfo fi = FileInfo;
			size = fi.Length;
			modifiedTime = fi.LastWriteTime;
		}

		FileInfo FileInfo
		{
			get
			{
				return new FileInfo(name);
			}
		}

		public bool Changed
		{
			get
			{
				FileInfo fi = FileInfo;
				if (fi.Length == size)
					return !fi.LastWriteTime.Equals(modifiedTime);
				return true;
			}
		}
	}
}

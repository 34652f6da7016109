using System;
using System.Collections.Generic;

namespace Valvilio.NED
{
	/// <summary>
	/// The sector shapes new sectors are made from; index 0 is "Cube".
	/// </summary>
	public static class Prefabs
	{
		public static List<string> list = new List<string>();

		public static void LoadPrefabs(string name)
		{
			throw new NotImplementedException();
		}

		public static void SavePrefabs(string name)
		{
			throw new NotImplementedException();
		}

		public static JKSector GetPrefab(int n)
		{
			throw new NotImplementedException();
		}

		public static void AddPrefab(string name, JKSector sec)
		{
			throw new NotImplementedException();
		}

		public static void DeletePrefab(int n)
		{
			throw new NotImplementedException();
		}
	}
}

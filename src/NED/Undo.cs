using System;

namespace Valvilio.NED
{
	/// <summary>
	/// The editor's undo buffer: each record (StartUndoRec) groups the snapshots of the sectors,
	/// things, lights and hierarchy nodes an edit changes, and ApplyUndo restores the last record.
	/// </summary>
	public static class Undo
	{
		public enum Change { Added, Changed, Deleted }
		public enum SectorChange { Geo, Val, Both }

		public static void StartUndoRec(string name)
		{
			throw new NotImplementedException();
		}

		public static void SaveSecUndo(JKSector sec, Change change, SectorChange what)
		{
			throw new NotImplementedException();
		}

		public static void SaveThingUndo(JKThing thing, Change change)
		{
			throw new NotImplementedException();
		}

		public static void SaveLightUndo(JedLight light, Change change)
		{
			throw new NotImplementedException();
		}

		public static void SaveNodeUndo(JKModel.HNode node, Change change)
		{
			throw new NotImplementedException();
		}

		public static void ClearUndoBuffer()
		{
			throw new NotImplementedException();
		}

		public static void ClearNodesUndo()
		{
			throw new NotImplementedException();
		}

		public static void ApplyUndo()
		{
			throw new NotImplementedException();
		}
	}
}

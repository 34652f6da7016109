/*
 * Caches one hash code per node, computed once by the overridable _GetHashCode and cleared by
 * DirtyHashCode; clearing also walks up through every ancestor, so a parent whose hash depends on
 * its children recomputes it.
 */
namespace Valvilio
{
	public class HashCodeNode
	{
		private HashCodeNode _Parent;
		public HashCodeNode Parent
		{
			get { return _Parent; }
			set
			{
				// Both the old and the new parent are dirtied, since each one gains or loses this
				// child.
				if (_Parent == value)
					return;
				if (_Parent != null)
					_Parent.DirtyHashCode();
				_Parent = value;
				if (_Parent != null)
					_Parent.DirtyHashCode();
			}
		}

		public sealed override int GetHashCode()
		{
			lock (HashCodeLock)
			{
				if (!HashCode.HasValue)
					HashCode = _GetHashCode();
				return HashCode.Value;
			}
		}

		public sealed override bool Equals(object obj)
		{
			HashCodeNode Other = obj as HashCodeNode;
			if (Other == null)
				return false;
			if (this == Other)
				return true;
			if (GetHashCode() != Other.GetHashCode())
				return false;
			return _Equals(Other);
		}

		public virtual int _GetHashCode()
		{
			return 0;
		}

		public virtual bool _Equals(HashCodeNode n)
		{
			return true;
		}

		object HashCodeLock = new object();
		int? HashCode;
		public void DirtyHashCode()
		{
			lock (HashCodeLock)
			{
				HashCode = null;
				if (Parent != null)
					Parent.DirtyHashCode();
			}
		}
	}
}

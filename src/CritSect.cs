using System;
using System.Threading;

namespace Valvilio
{
	public class CritSect
	{
		readonly object sync = new object();

		public struct Holder : IDisposable
		{
			readonly object sync;
			public Holder(object o) { sync = o; Monitor.Enter(o); }
			public void Dispose() { if (sync != null) Monitor.Exit(sync); }
		}

		public Holder Lock { get { return new Holder(sync); } }
	}
}

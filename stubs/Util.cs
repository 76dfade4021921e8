// Stand-in for the maker's utility library Belnelia.SupplyChain.DotNet.Util, which no registry
// serves. Written from its callers: a wait cursor for a block of work, and a culture switch
// around number parsing.
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace Belnelia.SupplyChain.DotNet.Util
{
	/// <summary>
	/// Stand-in: shows the hourglass cursor until disposed.
	/// </summary>
	public class WaitCursor : IDisposable
	{
		private readonly Cursor previous = Cursor.Current;

		public WaitCursor()
		{
			Cursor.Current = Cursors.WaitCursor;
		}

		public void Dispose()
		{
			Cursor.Current = previous;
		}
	}

	/// <summary>
	/// Stand-in: switches the thread to the invariant culture, so that numbers written by the
	/// optimizer parse the same everywhere, and restores the culture when disposed.
	/// </summary>
	public class TempLocale : IDisposable
	{
		private readonly CultureInfo previous = Thread.CurrentThread.CurrentCulture;

		public TempLocale()
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = previous;
		}
	}
}

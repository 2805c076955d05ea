/*
 * Hands out Transaction objects, each wrapping a new AutoTran on the current database and linked
 * back to the facade.
 */
using Evernote.Core.NativeObjects;
using Evernote.Core.Entities;

namespace Evernote.Core.Managers
{
	public class TransactionManager : BaseManager
	{
		public TransactionManager(Facade facade)
			: base(facade)
		{
		}

		public Transaction CreateTransaction()
		{
			return new Transaction(new AutoTran(CurrentENBase)) { Facade = Facade };
		}

		public override void Dispose()
		{
			base.Dispose();
		}
	}
}

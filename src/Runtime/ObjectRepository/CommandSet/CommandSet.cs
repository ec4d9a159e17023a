/*
 * Holds the storage commands used to select, insert, update and delete one kind of object. Each is
 * a plain settable property with no validation. Any of them stays null until a caller assigns it.
 */
namespace OverStore.Runtime.ObjectRepository.CommandSet
{
	public sealed class CommandSet : ICommandSet
	{
		#region HAS - SelectCommand
		private Storage.ICommand fSelectCommand;
		public Storage.ICommand SelectCommand
		{
			get { return fSelectCommand; }
			set { fSelectCommand = value; }
		}
		#endregion
		#region HAS - InsertCommand
		private Storage.ICommand fInsertCommand;
		public Storage.ICommand InsertCommand
		{
			get { return fInsertCommand; }
			set { fInsertCommand = value; }
		}
		#endregion
		#region HAS - UpdateCommand
		private Storage.ICommand fUpdateCommand;
		public Storage.ICommand UpdateCommand
		{
			get { return fUpdateCommand; }
			set { fUpdateCommand = value; }
		}
		#endregion
		#region HAS - DeleteCommand
		private Storage.ICommand fDeleteCommand;
		public Storage.ICommand DeleteCommand
		{
			get { return fDeleteCommand; }
			set { fDeleteCommand = value; }
		}
		#endregion
	}
}

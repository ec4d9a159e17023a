using System;
using System.Data;

namespace OverStore.Runtime.Storage
{
    /// <summary>
    /// Container that wraps <see cref="IDbCommand"/>, <see cref="IDbConnection"/>, <see cref="IDbTransaction"/> and <see cref="IDataReader"/>.
    /// </summary>
    public class DataCommandContainer : IDisposable
    {
        /// <summary>
        /// Bundles a command with its connection, transaction and lazily opened reader.
        /// </summary>
        private readonly IDbCommand _Command;
        private readonly IDbConnection _Connection;
        private readonly IDbTransaction _Transaction;
        private readonly Func<DataCommandContainer, IDataReader> _CreateReaderFunc;
        private readonly Object _OperationScope;
        private readonly Boolean _IsCommandReused;

        private IDataReader _Reader;

        /// <summary>
        /// Creates instances of DataCommandContainer.
        /// </summary>
        public DataCommandContainer(IDbCommand command, object operationScope, Func<DataCommandContainer, IDataReader> createReader, Boolean isCommandReused)
        {
            if (ReferenceEquals(command, null))
                throw new ArgumentNullException("command");

            if (ReferenceEquals(operationScope, null))
                throw new ArgumentNullException("operationScope");

            if (ReferenceEquals(createReader, null))
                throw new ArgumentNullException("createReader");

            this._Command = command;
            // Connection and transaction are captured once, when the container is built. Changing
            // them on the command later does not change what this container reports.
            this._Connection = command.Connection;
            this._Transaction = command.Transaction;
            this._CreateReaderFunc = createReader;
            this._OperationScope = operationScope;
            this._IsCommandReused = isCommandReused;
        }

        /// <summary>
        /// Executed <see cref="IDbCommand"/> instance.
        /// </summary>
        public IDbCommand Command
        {
            get
            {
                return this._Command;
            }
        }

        /// <summary>
        /// <see cref="IDbConnection"/> of <see cref="IDbCommand"/>.
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                return this._Connection;
            }
        }

        /// <summary>
        /// <see cref="IDbTransaction"/> of <see cref="IDbConnection"/>.
        /// </summary>
        public IDbTransaction Transaction
        {
            get
            {
                return this._Transaction;
            }
        }

        /// <summary>
        /// OverStore object responsible for command's execution.
        /// </summary>
        public Object OperationScope
        {
            get
            {
                return this._OperationScope;
            }
        }

        /// <summary>
        /// Results are read with this instance.
        /// </summary>
        public IDataReader DataReader
        {
            // The reader is created on first access and reused afterwards. If the factory returns
            // null, the next access calls it again.
            get
            {
                if (ReferenceEquals(this._Reader, null))
                    this._Reader = this._CreateReaderFunc(this);

                return this._Reader;
            }
        }

        /// <summary>
        /// Whether DataReader is created.
        /// </summary>
        public Boolean IsDataReaderOpened
        {
            // True only after DataReader has been read at least once with a non-null result.
            get
            {
                return !ReferenceEquals(this._Reader, null);
            }
        }

        /// <summary>
        /// Whether command is used more than once (executed).
        /// </summary>
        public Boolean IsCommandReused
        {
            get
            {
                return this._IsCommandReused;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Invokes <see cref="Disposing"/> event.
        /// </summary>
        public void Dispose()
        {
            if (this.Disposing != null)
                this.Disposing(this, EventArgs.Empty);
        }

        /// <summary>
        /// Used to dispose clean up operations.
        /// </summary>
        public event EventHandler Disposing;

        #endregion
    }
}

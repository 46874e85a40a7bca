using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using BELDERIX.API.Core.Logging;

namespace BELDERIX.IN.SoftwareManager.UI.Logging;

public sealed class UILogger : ILogger
    {
        #region Constructors

        public UILogger()
        {
            LoggerItems = new ObservableCollection<UILoggerItem>();
            // WPF locks loggerItemsBindingContext whenever it reads LoggerItems, and Write and
            // ClearMessages change it under the same lock, so items added from a worker thread
            // can be shown in a bound list without moving to the UI thread first.
            BindingOperations.EnableCollectionSynchronization(LoggerItems, loggerItemsBindingContext);
        }

        #endregion

        #region Destructors

        /// <summary>
        /// Runs only if Dispose() was never called, because Dispose() suppresses finalization.
        /// </summary>
        ~UILogger()
        {
            Dispose(false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only the collection created in the constructor is registered for cross-thread binding. A
        /// collection assigned here is not.
        /// </summary>
        public ObservableCollection<UILoggerItem> LoggerItems { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Binding context for syncing utilized ObservableCollections via ItemSource
        /// </summary>
        private object loggerItemsBindingContext = new object();

        /// <summary>
        /// Shows if the object is disposed
        /// </summary>
        private bool isDisposed = false;

        #endregion

        #region Public

        /// <summary>
        /// Writes the <paramref name="message"/> to the output with loggerItemType Information
        /// </summary>
        /// <param name="message">The message that should be written to the output</param>
        public void WriteInformation(string message)
        {
            Write(message, null, LoggerItemType.Information, null);
        }

        /// <summary>
        /// Writes the <paramref name="message"/> and <paramref name="detailData"/> to the output with loggerItemType Information
        /// </summary>
        /// <param name="message">The message that should be written to the output</param>
        /// <param name="detailData">The object that should be written to the output</param>
        public void WriteInformation(string message, object detailData)
        {
            Write(message, detailData, LoggerItemType.Information, null);
        }

        /// <summary>
        /// Writes the <paramref name="message"/> to the output with loggerItemType Warning
        /// </summary>
        /// <param name="message">The message that should be written to the output</param>
        public void WriteWarning(string message)
        {
            Write(message, null, LoggerItemType.Warning, null);
        }

        /// <summary>
        /// Writes the <paramref name="message"/> and <paramref name="detailData"/> to the output with loggerItemType Warning
        /// </summary>
        /// <param name="message">The message that should be written to the output</param>
        /// <param name="detailData">The object that should be written to the output</param>
        public void WriteWarning(string message, object detailData)
        {
            Write(message, detailData, LoggerItemType.Warning, null);
        }

        /// <summary>
        /// Writes the <paramref name="message"/> to the output with loggerItemType Error
        /// </summary>
        /// <param name="message">The message that should be written to the output</param>
        public void WriteError(string message)
        {
            Write(message, null, LoggerItemType.Error, null);
        }

        /// <summary>
        /// Writes the <paramref name="message"/> and <paramref name="exception"/> to the output with loggerItemType Exception
        /// </summary>
        /// <param name="message">The message that should be written to the output</param>
        /// <param name="exception">The exception that should be written to the output</param>
        public void WriteError(string message, Exception exception)
        {
            // With an exception argument the item is tagged Exception ("EXC"), not Error, even
            // when the exception is null.
            Write(message, null, LoggerItemType.Exception, exception);
        }

        /// <summary>
        /// Writes the <paramref name="message"/> to the output with loggerItemType Exception
        /// </summary>
        /// <param name="message">The message that should be written to the output</param>
        /// <param name="detailData">The object that should be written to the output</param>
        /// <param name="exception">The exception that should be written to the output</param>
        public void WriteError(string message, Exception exception, object detailData)
        {
            Write(message, detailData, LoggerItemType.Exception, exception);
        }

        /// <summary>
        /// Writes the <paramref name="message"/> to the output with Information
        /// </summary>
        /// <param name="message">The message that should be written to the output</param>
        public void WriteLine(string message)
        {
            // Same as WriteInformation(message). The text is stored as given; no line break is
            // appended.
            Write(message, null, LoggerItemType.Information, null);
        }

        #endregion

        #region Private

        /// <summary>
        /// Writes the <paramref name="message"/>, <paramref name="detailData"/> and <paramref name="exception"/> with the defined <paramref name="outputItemType"/> to the output
        /// </summary>
        /// <param name="message">The message that should be written to the output</param>
        /// <param name="detailData">The object that should be written to the output</param>
        /// <param name="outputItemType">The output item that the output should use for trace or log</param>
        private void Write(string message, object detailData, LoggerItemType outputItemType, Exception exception)
        {
            // The item's time stamp is taken here, when it is constructed, not when the UI shows
            // it. Null messages and null detail data are stored as given.
            lock (loggerItemsBindingContext)
            {
                LoggerItems.Add(new UILoggerItem { DetailData = detailData, Message = message, LoggerItemType = outputItemType, Exception = exception });
            }
        }

        /// <summary>
        /// Clears all messages from ouput
        /// </summary>
        public void ClearMessages()
        {
            // Raises a Reset change, so bound lists drop every row at once rather than one by one.
            lock (loggerItemsBindingContext)
            {
                LoggerItems.Clear();
            }
        }

#region IDisposable

        /// <summary>
        /// Disposes the managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running later for an object already disposed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the managed resources (and the unmanaged resources if <paramref name="isDisposing"/> is true)
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            // Repeated calls do nothing. Neither call path releases anything; only the flag is
            // set.
            if (isDisposed)
                return;

            isDisposed = true;
        } 

#endregion

#endregion
    }

/*
 * Holds one log entry for display in a bound view: its message, creation time, optional detail
 * object, optional exception and entry type. Each settable property stores its value and then
 * raises PropertyChanged with its own name, so bound views refresh. ToString turns the entry into
 * a single text line with a three-letter type tag.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BELDERIX.IN.SoftwareManager.UI.Logging;

public sealed class UILoggerItem : INotifyPropertyChanged
    {
        #region Properties

        public string Message
        {
            get { return message; }
            set { message = value; OnPropertyChanged(); }
        }

        public DateTime LogDateTime
        {
            get { return logDateTime; }
            set { logDateTime = value; OnPropertyChanged(); }
        }

        public object DetailData
        {
            get { return detailData; }
            set { detailData = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Worked out on each read from DetailData, so it has no field of its own; HasException
        /// works the same way.
        /// </summary>
        public bool HasDetailData
        {
            get { return DetailData != null; }
        }

        public Exception Exception
        {
            get { return exception; }
            set { exception = value; OnPropertyChanged(); }
        }

        public bool HasException
        {
            get { return Exception != null; }
        }

        public LoggerItemType LoggerItemType
        {
            get { return loggerItemType; }
            set { loggerItemType = value; OnPropertyChanged(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // An example: a Warning entry created at 14:05:09 with message "Disk low" gives "[WRN]
            // yyyyMMdd 14:05:09 - Disk low", with the eight date digits filled in.
            return string.Format("[{0}] {1:yyyyMMdd HH:mm:ss} - {2}", GetMappingConfigurationOutputItemTypeShort(this.LoggerItemType), LogDateTime, Message);
        }

        private static string GetMappingConfigurationOutputItemTypeShort(LoggerItemType loggerItemType)
        {
            // Information and any value not listed fall through to "INF".
            switch(loggerItemType)
            {
                case LoggerItemType.Error:
                    return "ERR";
                case LoggerItemType.Exception:
                    return "EXC";
                case LoggerItemType.Warning:
                    return "WRN";
                case LoggerItemType.Information:
                default:
                    return "INF";
            }
        }
        #endregion

#region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        public void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Copying the delegate first means a handler removed on another thread after the null
            // check cannot make the call fail.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Set to local time when the item is created, so entries carry their creation time unless
        /// it is set later.
        /// </summary>
        private DateTime logDateTime = DateTime.Now;
        private string message;
        private object detailData;
        private Exception exception;
        private LoggerItemType loggerItemType;

        #endregion
    }

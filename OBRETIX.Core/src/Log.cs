/*
 * Keeps running call statistics for one named method: call count, last, total, average, minimum
 * and maximum duration, success and failure counts, and the latest error details. A constructor
 * seeds the record from a first call, either timed or untimed and either successful or failed, and
 * callers then update it through the setters. The TotalDuration setter recomputes the average from
 * the current Count, so Count should be updated before TotalDuration. HasError is the only setter
 * that raises change notifications, and it also raises one for HasErrorImage, which is derived
 * from it.
 */
using System;
using System.ComponentModel;

namespace OBRETIX.Core.TO
{
    public class Log : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when there is at least one subscriber, thanks to the
        /// null-conditional invoke.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Constructor Methods.
        /// <summary>
        /// A successful first call: every duration statistic starts at the single measured
        /// duration.
        /// </summary>
        public Log(string methodName, double duration)
        {
            this.methodName = methodName;
            this.count = 1;
            this.lastDuration = duration;
            this.totalDuration = duration;
            this.avgDuration = duration;
            this.minDuration = duration;
            this.maxDuration = duration;
            this.success = 1;
            this.fail = 0;
            this.errorDate = DateTime.Now;
            this.error = "No errors.";
            this.errorMethod = string.Empty;
            this.hasError = false;
        }

        /// <summary>
        /// A timed failed first call: the duration statistics are seeded as on success, but the
        /// failure count and the error fields are set instead.
        /// </summary>
        public Log(string methodName, double duration, string error, string errorMethod)
        {
            this.methodName = methodName;
            this.count = 1;
            this.lastDuration = duration;
            this.totalDuration = duration;
            this.avgDuration = duration;
            this.minDuration = duration;
            this.maxDuration = duration;
            this.success = 0;
            this.fail = 1;
            this.errorDate = DateTime.Now;
            this.error = error;
            this.errorMethod = errorMethod;
            this.hasError = true;
        }

        /// <summary>
        /// An untimed failure: the duration fields keep their default of 0.
        /// </summary>
        public Log(string methodName, string error, string errorMethod)
        {
            this.methodName = methodName;
            this.count = 1;
            this.success = 0;
            this.fail = 1;
            this.errorDate = DateTime.Now;
            this.error = error;
            this.errorMethod = errorMethod;
            this.hasError = true;
        }

        /// <summary>
        /// Same as the untimed failure above, with no error method recorded.
        /// </summary>
        public Log(string methodName, string error)
        {
            this.methodName = methodName;
            this.count = 1;
            this.success = 0;
            this.fail = 1;
            this.errorDate = DateTime.Now;
            this.error = error;
            this.errorMethod = string.Empty;
            this.hasError = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Only the constructors assign this, so it cannot change after construction.
        /// </summary>
        private string methodName;
        public string MethodName
        {
            get { return this.methodName; }
        }

        private int count;
        public int Count
        {
            get { return this.count; }
            set { this.count = value; }
        }

        private double lastDuration;
        public double LastDuration
        {
            get { return this.lastDuration; }
            set { this.lastDuration = value; }
        }

        private double totalDuration;
        public double TotalDuration
        {
            get { return this.totalDuration; }
            set 
            { 
                this.totalDuration = value;
                // The average uses the current count, for example total 30 with count 2 gives 15.
                // If count is 0, the int is promoted to double, so the result is Infinity, or NaN
                // when the total is also 0.
                this.avgDuration = this.totalDuration / this.count;
            }
        }

        private double avgDuration;
        public double AvgDuration
        {
            get { return this.avgDuration; }
        }

        private double minDuration;
        public double MinDuration
        {
            get { return this.minDuration; }
            set 
            { 
                // The setter can only lower the value: with 5 stored, setting 3 stores 3, but
                // setting 8 leaves 3.
                if(this.minDuration > value)
                { 
                    this.minDuration = value;
                }
            }
        }

        private double maxDuration;
        public double MaxDuration
        {
            get { return this.maxDuration; }
            set
            {
                // The setter can only raise the value: larger values replace it, and smaller ones
                // are ignored.
                if (this.maxDuration < value)
                {
                    this.maxDuration = value;
                }
            }
        }

        private int success;
        public int Success
        {
            get { return this.success; }
            set { this.success = value; }
        }

        private int fail;
        public int Fail
        {
            get { return this.fail; }
            set { this.fail = value; }
        }

        private DateTime errorDate;
        public DateTime ErrorDate
        {
            get { return this.errorDate; }
            set { this.errorDate = value; }
        }

        string error;
        public string Error
        {
            get { return this.error; }
            set { this.error = value; }
        }

        private string errorMethod;
        public string ErrorMethod
        {
            get { return this.errorMethod; }
            set { this.errorMethod = value; }
        }

        private bool hasError;
        public bool HasError
        {
            get { return this.hasError; }
            set 
            { 
                // Notifies only on a real change, and also notifies HasErrorImage because its
                // value depends on this flag.
                if(this.hasError != value)
                {
                    this.hasError = value;
                    OnPropertyChanged("HasError");
                    OnPropertyChanged("HasErrorImage");
                }
            }
        }

        public string HasErrorImage
        {
            get 
            {
                // Returns a relative resource path, choosing the error image when hasError is true
                // and the other image otherwise.
                return this.hasError ? "Resources/logger-error.png" : "Resources/corresponded_bet.png";
            }
        }

        #endregion
    }
}

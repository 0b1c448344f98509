/*
 * Collects per-method log entries in three bindable collections: general timings with success or
 * failure, functionality errors, and Betfair errors. It also holds API and connection status
 * values for display. Each collection has its own static lock, which its Set methods take before
 * finding an entry by exact MethodName and either updating it or appending a new one. Any failure
 * sets HasError, whose setter also refreshes the three error totals. A success that clears a
 * flagged entry recomputes the flag from all three collections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace OBRETIX.Core.TO
{
    public class Logger : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// These locks are static, so every Logger instance shares them, and the constructor
        /// registers them with WPF so bound views take the same lock while reading.
        /// </summary>
        private static object _lockLogs = new object();
        private static object _lockFunctionalityLogs = new object();
        private static object _lockBetfairLogs = new object();

        private ObservableCollection<Log> logs;
        private ObservableCollection<Log> functionalityLogs;
        private ObservableCollection<Log> betfairLogs;
        private bool hasError;

        private APIStatus.API apiUKStatus;
        private APIStatus.API esaAPIStatus;
        private string statusColor;
        private string statusImage;
        private string statusText;
        private string statusFontColor;
        private ConcurrentDictionary<string, APIStatus.CoreStatus> coreStatus;

        public Logger()
        {
            logs = new ObservableCollection<Log>();
            functionalityLogs = new ObservableCollection<Log>();
            betfairLogs = new ObservableCollection<Log>();
            this.hasError = false;
            
            this.coreStatus = new ConcurrentDictionary<string, APIStatus.CoreStatus>();

            // Needs a running WPF Application, because Application.Current is dereferenced. The
            // registration is queued with BeginInvoke and runs on the UI thread after the
            // constructor returns, pairing each collection with the lock its Set methods use.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(logs, _lockLogs);
                BindingOperations.EnableCollectionSynchronization(functionalityLogs, _lockFunctionalityLogs);
                BindingOperations.EnableCollectionSynchronization(betfairLogs, _lockBetfairLogs);
            }));
            
        }

        public ObservableCollection<Log> Logs
        {
            get { return logs; }
        }

        public ObservableCollection<Log> FuncionalityLogs
        {
            get { return functionalityLogs; }
        }

        public ObservableCollection<Log> BetfairLogs
        {
            get { return betfairLogs; }
        }

        public void SetLog(string methodName, double duration)
        {
            lock (_lockLogs)
            {
                // The match is exact and case-sensitive, so "GetMarkets" and "getMarkets" keep
                // separate entries.
                var existingLog = logs.FirstOrDefault(l => l.MethodName.Equals(methodName));
                if (existingLog != null)
                {
                    existingLog.Count++;
                    existingLog.LastDuration = duration;
                    existingLog.TotalDuration += duration;
                    // Min and Max are both overwritten with this call's duration, the same value
                    // as LastDuration.
                    existingLog.MinDuration = duration;
                    existingLog.MaxDuration = duration;
                    existingLog.Success++;
                    // Reads the old flag before clearing it, so the global flag is recomputed only
                    // when this success actually cleared an error.
                    bool hadError = existingLog.HasError;
                    existingLog.HasError = false;
                    // Setting the global flag also raises the notices for the three totals, and those
                    // totals are recounted from the entries' own flags.
                    if (hadError)
                        HasError = logs.Any(l => l.HasError) || functionalityLogs.Any(l => l.HasError) || betfairLogs.Any(l => l.HasError);
                }
                else
                {
                    Log newLog = new Log(methodName, duration);
                    // Stores the name behind a fixed prefix, so "GetMarkets" becomes
                    // "WTCore.Factory.GetMarkets".
                    newLog.ErrorMethod = "WTCore.Factory." + methodName;
                    logs.Add(newLog);
                }
            }
        }
        
        public void SetLog(string methodName, double duration, Exception ex, string errorMethod)
        {
            // Built before the lock, so a null exception throws before any entry or flag changes.
            string err = ex.ToString();
            lock (_lockLogs)
            {
                var existingLog = logs.FirstOrDefault(l => l.MethodName.Equals(methodName));
                if (existingLog != null)
                {
                    existingLog.Count++;
                    existingLog.LastDuration = duration;
                    existingLog.TotalDuration += duration;
                    existingLog.MinDuration = duration;
                    existingLog.MaxDuration = duration;
                    existingLog.Fail++;
                    existingLog.ErrorDate = DateTime.Now;
                    existingLog.Error = err;
                    // The prefix goes on the errorMethod argument rather than methodName, so the
                    // entry keeps its lookup key while recording where the failure happened.
                    existingLog.ErrorMethod = "WTCore.Factory." + errorMethod;
                    existingLog.HasError = true;
                    HasError = true;
                }
                else
                {
                    Log newLog = new Log(methodName, duration, err, errorMethod);
                    // Overwrites the ErrorMethod the constructor received with the prefixed form.
                    newLog.ErrorMethod = "WTCore.Factory." + errorMethod;
                    newLog.HasError = true;
                    HasError = true;
                    logs.Add(newLog);
                }
            }
        }

        public void SetLogFunc(string methodName, Exception ex)
        {
            string err = ex.ToString();
            // With a '<' present, the text before it has each '+' turned into a space and is
            // joined to the text between the first '<' and the next '>'. For example,
            // "App.Worker+<Run>d__3" becomes "App.Worker Run", and a name without '<' is kept
            // whole.
            methodName = methodName.Split('<').Count() > 1 ? methodName.Split('<')[0].ToString().Replace("+", " ") + methodName.Split('<')[1].Split('>')[0].ToString() : methodName.Split('<')[0].ToString();
            lock (_lockFunctionalityLogs)
            {
                // Looks entries up by the normalized name, so repeated failures from one method
                // collapse into a single entry whose Error and ErrorDate hold the latest failure.
                var existingLog = FuncionalityLogs.FirstOrDefault(l => l.MethodName.Equals(methodName));
                if (existingLog != null)
                {
                    // Records no durations here, and Count and Fail rise together.
                    existingLog.Count++;
                    existingLog.Fail++;
                    existingLog.ErrorDate = DateTime.Now;
                    existingLog.Error = err;
                    existingLog.HasError = true;
                    HasError = true;
                }
                else
                {
                    existingLog = new Log(methodName, err);
                    // ErrorMethod holds the normalized name, with no prefix.
                    existingLog.ErrorMethod = methodName;
                    functionalityLogs.Add(existingLog);
                    HasError = true;
                }
            }
        }

        /// <summary>
        /// error is already a string here. A null error throws.
        /// </summary>
        public void SetLogBetfair(string methodName, string error, string errorMethod)
        {
            // Applies the same name normalization as SetLogFunc.
            methodName = methodName.Split('<').Count() > 1 ? methodName.Split('<')[0].ToString().Replace("+", " ") + methodName.Split('<')[1].Split('>')[0].ToString() : methodName.Split('<')[0].ToString();
            lock (_lockBetfairLogs)
            {
                var existingLog = betfairLogs.FirstOrDefault(l => l.MethodName.Equals(methodName));
                if (existingLog != null)
                {
                    existingLog.Count++;
                    existingLog.Fail++;
                    existingLog.ErrorDate = DateTime.Now;
                    existingLog.Error = error.ToString();
                    existingLog.HasError = true;
                    HasError = true;
                }
                else
                {
                    // The errorMethod argument reaches only the Log constructor, because the next
                    // line replaces ErrorMethod with the normalized method name.
                    existingLog = new Log(methodName, error.ToString(), errorMethod);
                    existingLog.ErrorMethod = methodName;
                    betfairLogs.Add(existingLog);
                    HasError = true;
                }
            }
        }
        
        /// <summary>
        /// Unlike SetLogBetfair, this does not normalize the name, so a raw name containing '&lt;'
        /// keeps an entry separate from its normalized form. Every call counts as a failure and
        /// also records the duration.
        /// </summary>
        public void SetLogBetfairDuration(string methodName, double duration, string error, string errorMethod)
        {
            lock (_lockBetfairLogs)
            {
                var existingLog = betfairLogs.FirstOrDefault(l => l.MethodName.Equals(methodName));
                if (existingLog != null)
                {
                    existingLog.Count++;
                    existingLog.LastDuration = duration;
                    existingLog.TotalDuration += duration;
                    existingLog.MinDuration = duration;
                    existingLog.MaxDuration = duration;
                    existingLog.Fail++;
                    existingLog.ErrorDate = DateTime.Now;
                    existingLog.Error = error.ToString();
                    existingLog.HasError = true;
                    HasError = true;
                }
                else
                {
                    betfairLogs.Add(new Log(methodName, duration, error.ToString(), errorMethod));
                    HasError = true;
                }
            }
        }

        /// <summary>
        /// Every set raises four notices, even when the value is unchanged, so setting the flag is
        /// also how the three totals get refreshed in a view.
        /// </summary>
        public bool HasError 
        {
            get { return hasError; }
            set 
            { 
                hasError = value;
                OnPropertyChanged("HasError");

                OnPropertyChanged("TotalErrorsLogs");
                OnPropertyChanged("TotalErrorsFuncLogs");
                OnPropertyChanged("TotalErrorsBetfairLogs");
            }
        }

        /// <summary>
        /// Recounted on each read, so five entries with two flagged give 2, and views see the new
        /// count only after HasError is set.
        /// </summary>
        public int TotalErrorsLogs
        {
            get
            {
                return logs.Where(l => l.HasError).Count();
            }
        }

        public int TotalErrorsFuncLogs
        {
            get
            {
                return functionalityLogs.Where(l => l.HasError).Count();
            }
        }

        public int TotalErrorsBetfairLogs
        {
            get
            {
                return betfairLogs.Where(l => l.HasError).Count();
            }
        }

        /// <summary>
        /// This and the status properties below raise their notice on every set, with no equality
        /// check.
        /// </summary>
        public APIStatus.API APIUKStatus
        {
            get { return apiUKStatus; }
            set
            {
                apiUKStatus = value;
                OnPropertyChanged("APIUKStatus");
            }
        }

        public APIStatus.API ESAAPIStatus
        {
            get { return esaAPIStatus; }
            set
            {
                esaAPIStatus = value;
                OnPropertyChanged("ESAAPIStatus");
            }
        }

        public string StatusColor
        {
            get { return statusColor; }
            set
            {
                statusColor = value;
                OnPropertyChanged("StatusColor");
            }
        }

        public string StatusImage
        {
            get { return statusImage; }
            set
            {
                statusImage = value;
                OnPropertyChanged("StatusImage");
            }
        }

        public string StatusText
        {
            get { return statusText; }
            set
            {
                statusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        public string StatusFontColor
        {
            get { return statusFontColor; }
            set
            {
                statusFontColor = value;
                OnPropertyChanged("StatusFontColor");
            }
        }

        /// <summary>
        /// The setter swaps the whole dictionary without a notice, and code holding the old
        /// reference keeps writing to the old dictionary.
        /// </summary>
        public ConcurrentDictionary<string, APIStatus.CoreStatus> CoreStatus
        {
            get { return coreStatus; }
            set
            {
                coreStatus = value;
            }
        }

    }
}

/*
 * Holds the shared progress state of a background run and adapts it for WPF bindings. Model and
 * its nested Progress guard most fields with lock(this), and their setters raise change events on
 * the application dispatcher after leaving the lock, only when a value actually changes.
 * IsCancelled is the exception: it is neither locked nor dispatched. ViewModel wraps a Model,
 * hands Common and Download to two ProgressViewModel instances, and turns model events into
 * PropertyChanged. ProgressViewModel derives sums, percentages and remaining bytes from one
 * Progress. Assigning a new model to either view model unsubscribes from the old one before
 * subscribing to the new one.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Most.Background
{
    public class Model
    {
        private bool isProlonged = false;
        private string path;
        private bool isCancelled = false;

        /// <summary>
        /// Raised through Dispatcher.Invoke, so the setter blocks until the handlers on the
        /// dispatcher thread finish.
        /// </summary>
        public event EventHandler<bool> IsProlongedChanged;
        public bool IsProlonged
        {
            get
            {
                lock (this)
                {
                    return isProlonged;
                }
            }
            set
            {
                // The event is raised after the lock is released, because Invoke waits for the
                // dispatcher thread, which may itself read IsProlonged and need the lock.
                bool changed = false;
                lock (this)
                {
                    if (isProlonged != value)
                    {
                        changed = true;
                        isProlonged = value;
                    }
                }

                if (changed)
                {
                    // With no current Application the event is skipped entirely rather than raised
                    // on this thread.
                    System.Windows.Application.Current?.Dispatcher.Invoke(() => IsProlongedChanged?.Invoke(this, value));
                }
            }
        }
        /// <summary>
        /// Not locked and raises no event.
        /// </summary>
        public string Name { get; set; }

        public event EventHandler<string> PathChanged;
        public string Path
        {
            get
            {
                lock (this)
                {
                    return path;
                }
            }
            set
            {
                bool changed = false;
                lock (this)
                {
                    if (path != value)
                    {
                        changed = true;
                        path = value;
                    }
                }

                if (changed)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() => PathChanged?.Invoke(this, value));
                }
            }
        }

        public event EventHandler<bool> IsCancelledChanged;
        public bool IsCancelled
        {
            // Unlike the other properties, this takes no lock and raises its event on the setter's
            // own thread. Installer relies on that to cancel its worker directly.
            get { return isCancelled; }
            set 
            {
                if (isCancelled != value)
                {
                    isCancelled = value;
                    IsCancelledChanged?.Invoke(this, value); 
                }
            }
        }

        /// <summary>
        /// Derived from Error on every read, so it follows whatever exception was stored last.
        /// </summary>
        public bool IsInternetError { get { return Talritra.TalritraException.Reason.Web.IsConnectionException(Error); } }
        public bool IsCancelledByUser { get { return IsCancelled; } }

        /// <summary>
        /// Public field with no lock and no event, written by the workers' catch blocks.
        /// </summary>
        public Exception Error;

        public void Clear()
        {
            // Writes the backing fields directly, so IsProlongedChanged and IsCancelledChanged are
            // not raised. Path goes through its setter and may raise PathChanged.
            isProlonged = isCancelled = false;
            Name = Path = string.Empty;
            Error = null;

            // Zeroes both counters and totals, and raises events only for values that were not
            // already zero.
            Reset(0, 0);
        }
        public void Reset(long commonTotal, long downloadTotal)
        {
            Common.Reset(commonTotal);
            Download.Reset(downloadTotal);
        }

        /// <summary>
        /// The workers add each transaction's Size to Common and its DownloadSize to Download.
        /// </summary>
        public Progress Common = new Progress();
        public Progress Download = new Progress();

        /// <summary>
        /// Processing holds bytes of work in flight and Processed holds completed bytes; setting
        /// Processed always clears Processing.
        /// </summary>
        public class Progress
        { 
            private long total;
            public event EventHandler<long> TotalChanged;
            public long Total
            {
                get
                {
                    lock (this)
                    {
                        return total;
                    }
                }
                set
                {
                    bool changed = false;
                    lock (this)
                    {
                        if (total != value)
                        {
                            changed = true;
                            total = value;
                        }
                    }

                    if (changed)
                    {
                        // Total and Processing use BeginInvoke at Background priority, so their
                        // events are queued and may arrive after later updates. A handler that
                        // reads the properties sees the latest values, not the value passed to the
                        // event.
                        System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() => TotalChanged?.Invoke(this, value)), DispatcherPriority.Background);
                    }
                } 
            }

            private long processing = 0;
            public event EventHandler<long> ProcessingChanged;
            public long Processing
            {
                get
                {
                    lock (this)
                    {
                        return processing;
                    }
                }
                set
                {
                    bool changed = false;
                    lock (this)
                    {
                        if (processing != value)
                        {
                            changed = true;
                            processing = value;
                        }
                    }

                    if (changed)
                    {
                        System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() => ProcessingChanged?.Invoke(this, value)), DispatcherPriority.Background);
                    }
                }
            }

            private long processed = 0;
            public event EventHandler<long> ProcessedChanged;
            public long Processed
            {
                get
                {
                    lock (this)
                    {
                        return processed;
                    }
                }
                set
                {
                    bool changed = false;
                    lock (this)
                    {
                        // Compared before clamping, so repeatedly setting a value above total
                        // raises the event every time.
                        if (processed != value)
                        {
                            changed = true;
                            // Processing is cleared under the same lock so that Processed plus
                            // Processing does not count finished work twice.
                            processing = 0;
                            // Clamped to total. Example: with total 100, a value of 130 stores
                            // 100, while the event below still carries 130.
                            processed = (value > total) ? total : value;
                        }
                    }

                    if (changed)
                    {
                        // Invoke here, unlike Total and Processing, so both events are delivered
                        // before the setter returns. ProcessingChanged reports the reset to 0
                        // without going through the Processing setter.
                        System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                        {
                            ProcessedChanged?.Invoke(this, value);
                            ProcessingChanged?.Invoke(this, 0);
                        });
                    }
                }
            }

            public void Reset(long total)
            {
                // The chain sets Processed first and then Processing. Total is set last, which is
                // harmless for the clamp because the counters are already zero.
                Processing = Processed = 0;
                Total = total;
            }
        }
    }

    public class ViewModel : System.IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        protected Model model;

        /// <summary>
        /// Resolved from the service locator on every read.
        /// </summary>
        protected Talritra.Application.CurrentApplication _currentApp => Talritra.ServiceLocator.GetService<Talritra.Application.CurrentApplication>();

        public ViewModel()
        {
            Common = new ProgressViewModel();
            Download = new ProgressViewModel();
        }
        public virtual void Dispose()
        {
            // Goes through the Model setter, which unsubscribes from the events and detaches both
            // progress view models.
            Model = null;
        }
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public Model Model
        {
            get { return model; }
            set 
            {
                if (model != value)
                {
                    // Old handlers are removed before the field changes, so events from the
                    // previous model stop reaching this view model.
                    Unsubsribe(model);

                    Common.Model = value?.Common;
                    Download.Model = value?.Download;

                    model = value;

                    Subsribe(model);

                    // Raises PropertyChanged for Path and IsProlonged so bindings pick up the new
                    // model's values.
                    Update();
                }
            }
        }
        private void Subsribe(Model model)
        {
            if (model != null)
            {
                model.IsProlongedChanged += OnIsProlongedChanged;
                model.PathChanged += OnPathChanged;
            }
        }
        private void Unsubsribe(Model model)
        {
            if (model != null)
            {
                model.IsProlongedChanged -= OnIsProlongedChanged;
                model.PathChanged -= OnPathChanged;
            }
        }
        public ProgressViewModel Common { get; set; }
        public ProgressViewModel Download { get; set; }

        public bool IsProlonged
        {
            // False when no model is attached.
            get { return model?.IsProlonged ?? false; }
        }

        public string Path
        {
            get
            {
                if (model == null || string.IsNullOrEmpty(model.Path))
                {
                    return string.Empty;
                }

                // Only the file name is shown. Example: a model Path of C:\mods\b.pak shows b.pak.
                return System.IO.Path.GetFileName(model.Path);
            }
        }

        private void OnPathChanged(object sender, string e)
        {
            OnPropertyChanged(nameof(Path));
        }

        private void OnIsProlongedChanged(object sender, bool e)
        {
            OnPropertyChanged(nameof(IsProlonged));
        }

        private void Update()
        {
            // The handlers ignore these arguments and only raise PropertyChanged.
            OnPathChanged(this, string.Empty);
            OnIsProlongedChanged(this, false);
        }


        public class ProgressViewModel : System.ComponentModel.INotifyPropertyChanged
        {
            protected Model.Progress model;
            protected void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public Model.Progress Model
            {
                get { return model; }
                set
                {
                    if (model != value)
                    {
                        Unsubsribe(model);

                        model = value;

                        Subsribe(model);

                        Update();
                    }
                }
            }
            private void Subsribe(Model.Progress model)
            {
                if (model != null)
                {
                    model.TotalChanged += OnTotalChanged;
                    model.ProcessingChanged += OnProgressChanged;
                    model.ProcessedChanged += OnProgressChanged;
                }
            }
            private void Unsubsribe(Model.Progress model)
            {
                if (model != null)
                {
                    model.TotalChanged -= OnTotalChanged;
                    model.ProcessingChanged -= OnProgressChanged;
                    model.ProcessedChanged -= OnProgressChanged;
                }
            }

            /// <summary>
            /// Active while completed work is below the total, so a model with Total 0 and
            /// Processed 0 is inactive.
            /// </summary>
            public bool IsActive { get { return (model != null) && (model.Processed < model.Total); } }

            public long Total
            {
                get
                {
                    // Returns 1 with no model, so Total is not zero in that case, although a model
                    // can still report 0.
                    return model?.Total ?? 1;
                }
            }
            public string TotalAsString
            {
                get
                {
                    return Talritra.Application.VolumeConverter.FromBytes(Total).ToString("0");
                }
            }

            public long Progress
            {
                get 
                {
                    if (model == null)
                    {
                        return 0;
                    }

                    // Example: Processed 300 and Processing 50 give a Progress of 350.
                    return (model.Processed + model.Processing);
                }
            }
            public string ProgressAsString
            {
                get
                {
                    return Talritra.Application.VolumeConverter.FromBytes(Progress).ToString("0");
                }
            }
            public long PercentageProgress
            {
                get
                {
                    // Avoids division by zero when the model's Total is 0 or negative.
                    if (Total <= 0)
                    {
                        return 0;
                    }

                    // Integer division truncates, and the result is not clamped to 100. Example:
                    // Progress 355 of Total 1000 gives 35.
                    return (Progress * 100) / Total;
                }
            }
            public string PercentageProgressAsString
            {
                get
                {
                    return PercentageProgress.ToString() + "%";
            }
            }

            public long Remains
            {
                get 
                { 
                    if (Model == null)
                    {
                        return 0;
                    }

                    // Example: Total 1000, Processed 300 and Processing 50 leave 650. The result
                    // is negative if the sum exceeds Total.
                    return (Model.Total - (Model.Processed + Model.Processing));
                }
            }

            public string RemainsAsString
            {
                get {
                    return Talritra.Application.VolumeConverter.FromBytes(Remains).ToString("0");
                }
            }
            /// <summary>
            /// True only while bytes remain, so a model with Total 0 never counts as downloading.
            /// </summary>
            public bool IsDownloading { get { return (Remains > 0); } }

            private void OnTotalChanged(object sender, long e)
            {
                Update();
            }
            private void OnProgressChanged(object sender, long e)
            {
                Update();
            }
            private void Update()
            {
                // An empty property name tells WPF bindings that every property changed, which
                // refreshes all derived values at once.
                OnPropertyChanged(string.Empty);
            }
        }
    }
}

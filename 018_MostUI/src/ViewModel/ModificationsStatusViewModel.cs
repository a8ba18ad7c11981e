/*
 * Status view model for modification installs that turns the install metrics object into one
 * localised summary string. The constructor builds Metrics from the model's current metrics and
 * subscribes to MetricsChanged. Each change rebuilds Metrics, copies the metrics State into Action
 * and announces both. Logger.Generate appends one formatted fragment per non-zero counter, in a
 * fixed order: add, remove, update, restore, enable, disable.
 */
using Talritra.Model;
using Most.Background;
using Most.Background.Modifications;
using Most.Modification.Install;
using System;
using System.Collections.Generic;
using System.Text;

namespace Most.UI.ViewModel
{
    public class ModificationsStatusViewModel : Most.Background.Modifications.ViewModel
    {
        #region Logger

        /// <summary>
        /// Static helpers that only build text; nothing here writes to a log.
        /// </summary>
        protected static class Logger
        {
            #region Message

            /// <summary>
            /// Looks up the format string by resource key, then substitutes the count and, in the
            /// second overload, the download-size text.
            /// </summary>
            private static string Message(string key, long value) => string.Format(Talritra.Resources.StringFormat.Message(key), value);
            private static string Message(string key, long value1, string value2) => string.Format(Talritra.Resources.StringFormat.Message(key), value1, value2);

            #endregion Message

            #region Generate

            /// <summary>
            /// For example, Add=3 with AddDownload=0 and Remove=1, all others zero, gives the
            /// count-only add fragment for 3 followed by the remove fragment for 1. When every
            /// counter is zero the result is an empty string. Fragments are joined with no
            /// separator of their own.
            /// </summary>
            public static string Generate(Most.Modification.Install.Model metrics)
            {
                var result = new StringBuilder();

                if (metrics.Add > 0)
                {
                    // A zero AddDownload selects the count-only format; any other value selects
                    // the format that also shows AddDownloadAsString. Update and restore follow
                    // the same rule.
                    if (metrics.AddDownload == 0)
                    {
                        result.AppendFormat(Message("Most.Modifications.Metrics.Add.Format", metrics.Add));
                    }
                    else
                    {
                        result.AppendFormat(Message("Most.Modifications.Metrics.AddDownload.Format", metrics.Add, metrics.AddDownloadAsString));
                    }
                }

                if (metrics.Remove > 0)
                {
                    result.AppendFormat(Message("Most.Modifications.Metrics.Remove.Format", metrics.Remove));
                }

                if (metrics.Update > 0)
                {
                    if (metrics.UpdateDownload == 0)
                    {
                        result.AppendFormat(Message("Most.Modifications.Metrics.Update.Format", metrics.Update));
                    }
                    else
                    {
                        result.AppendFormat(Message("Most.Modifications.Metrics.UpdateDownload.Format", metrics.Update, metrics.UpdateDownloadAsString));
                    }
                }

                if (metrics.Restore > 0)
                {
                    if (metrics.RestoreDownload == 0)
                    {
                        result.AppendFormat(Message("Most.Modifications.Metrics.Restore.Format", metrics.Restore));
                    }
                    else
                    {
                        result.AppendFormat(Message("Most.Modifications.Metrics.RestoreDownload.Format", metrics.Restore, metrics.RestoreDownloadAsString));
                    }
                }

                if (metrics.Enable > 0)
                {
                    result.AppendFormat(Message("Most.Modifications.Metrics.Enable.Format", metrics.Enable));
                }

                if (metrics.Disable > 0)
                {
                    result.AppendFormat(Message("Most.Modifications.Metrics.Disable.Format", metrics.Disable));
                }

                return result.ToString();
            }

            #endregion Generate
        }

        #endregion Logger

        #region Action

        private Most.Modification.Install.Model.States action;

        /// <summary>
        /// Changed only from OnMetricsChanged, so it keeps its default until the first
        /// MetricsChanged; null metrics set it to 0.
        /// </summary>
        public Most.Modification.Install.Model.States Action
        {
            get { return action; }
            protected set
            {
                if (action != value)
                {
                    action = value;
                    OnPropertyChanged(nameof(Action));
                }
            }
        }

        /// <summary>
        /// Metrics has a plain auto-property setter, so its notification is raised explicitly here.
        /// Action notifies inside its own setter, and only when it actually changes.
        /// </summary>
        private void OnMetricsChanged(object sender, Most.Modification.Install.Model e)
        {
            Metrics = e == null ? string.Empty : Logger.Generate(e);
            Action = e?.State ?? 0;
            OnPropertyChanged(nameof(Metrics));
        }

        #region Constructor

        /// <summary>
        /// The initial Metrics text is built here, but Action is not set from model.Metrics; it
        /// stays at its default until an event arrives.
        /// </summary>
        public ModificationsStatusViewModel(ModificationsStatusModel model, Most.Background.Model downloadProgress)
          : base(model, downloadProgress)
        {
            // Metrics
            model.MetricsChanged += OnMetricsChanged;
            Metrics = model.Metrics == null ? string.Empty : Logger.Generate(model.Metrics);
        }

        #endregion Constructor

        #endregion Action

        #region Metrics

        public string Metrics { get; protected set; }

        #endregion Metrics
    }
}

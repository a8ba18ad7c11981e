/*
 * Carries the results of a route trace, which Tracer fills in step by step, together with the last
 * error. State is stored in a ValueQueue whose Changed event is exposed as StateChanged. The other
 * properties are plain and raise no events.
 */
using Talritra.Application.Model;
using System;
using System.Net;

namespace Most.Background.TraceRoute
{
    public class Model
    {
        private ValueQueue<States> state = new ValueQueue<States>("TraceRoute", States.Unknown);

        public States State
        {
            get => state.Value;
            set => state.Value = value;
        }
        public event EventHandler<States> StateChanged
        {
            add => state.Changed += value;
            remove => state.Changed -= value;
        }

        public string Url { get; set; }
        public string[] Information { get; set; }
        public Most.Web.Model.Files Files { get; set; }
        public IPHostEntry Host { get; set; }
        public IPHostEntry Mirror { get; set; }
        /// <summary>
        /// Hop addresses in TTL order, ending with the target when it replied.
        /// </summary>
        public IPAddress[] Route { get; set; }

        public Exception Error { get; set; }

        public enum States
        {
            Unknown,
            Trace,
            Tracing,
            TraceError,
            Traced,
            InternetError,
            Done,
        }
    }
}

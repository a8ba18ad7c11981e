/*
 * Traces the network route to the download host on a background worker and records each step in
 * the trace model. Trace loads the host URL when none is cached, loads CDN information and the
 * file list, resolves the host and its mirror, then walks the hops with Resolve. Each step writes
 * its result to Route before the next one starts, so a failure leaves the earlier results in
 * place. Errors become InternetError or TraceError, and OnCompleted writes the returned state, or
 * Done when the run was cancelled.
 */
using Talritra;
using Talritra.Application.Background;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace Most.Background.TraceRoute
{
    public class Tracer : Worker
    {
        private const string PingData = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";

        /// <summary>
        /// The trace stops after this many hops, as tracert does.
        /// </summary>
        private const int MaxHops = 30;

        protected Model Route;

        public Tracer() : base("TraceRoute")
        {
        }

        public void Run(Model route)
        {
            Route = route;

            base.Run();
        }

        protected override void OnWork(object sender, DoWorkEventArgs e)
        {
            Route.State = Model.States.Tracing;
            using (new Talritra.AppLogger.Buffered())
            {
                e.Result = Trace();
                e.Cancel = IsCancelled;
            }
        }
        protected override void OnCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    // A cancelled trace is reported as Done rather than as an error.
                    Route.State = Model.States.Done;
                    return;
                }

                // The result is the state that Trace returned. Reading it throws if the worker
                // faulted, and the catch turns that into TraceError.
                Route.State = (Model.States)(e.Result);
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
                Route.State = Model.States.TraceError;
            }
        }

        /// <summary>
        /// Pings with the given TTL and recurses with TTL + 1, one hop per call, up to MaxHops or
        /// until the run is cancelled.
        /// TtlExpired adds the hop's address and continues. TimedOut adds nothing but continues.
        /// Success adds the target and stops. Any other status throws.
        /// </summary>
        private List<IPAddress> Resolve(string hostNameOrAddress, int ttl)
        { 
            var pingSender = new Ping();
            // The second argument sets don't-fragment on each probe.
            var pingOptions = new PingOptions(ttl, true);
            var buffer = Encoding.ASCII.GetBytes(PingData);
            PingReply reply = null;

            // Waits up to 10000 ms for each hop.
            reply = pingSender.Send(hostNameOrAddress, 10000, buffer, pingOptions);

            var result = new List<IPAddress>();
            if (reply.Status == IPStatus.Success)
            {
                result.Add(reply.Address);
            }
            else if (reply.Status == IPStatus.TtlExpired || reply.Status == IPStatus.TimedOut)
            {
                if (reply.Status == IPStatus.TtlExpired)
                {
                    result.Add(reply.Address);
                }

                // Example: a target that answers at hop 4 yields hop 1, hop 2, hop 3 and the
                // target, with timed-out hops omitted. Recursion is at most 30 calls deep.
                if (ttl < MaxHops && !IsCancelled)
                {
                    var next_result = Resolve(hostNameOrAddress, ttl + 1);

                    result.AddRange(next_result);
                }
            }
            else
            {
                throw new Exception(string.Format("Reply status: {0}", reply.Status));
            }

            return result;
        }
        private IPAddress[] Trace(IPHostEntry host)
        {
            // Starts at TTL 1 toward the host name, not toward the resolved mirror.
            return Resolve(host.HostName, 1).ToArray();
        }
        private Model.States Trace()
        {
            Model.States Result = Model.States.Traced;
            try
            {
                // Cleared first so an error from a previous trace is not reported for this one.
                Route.Error = null;

                Route.Url = Load();

                Route.Information = Most.Web.CDN.Information.Load();
                Route.Files = Most.Web.WGET.Load();
                Route.Files.Log();

                Route.Host = Most.Web.Factory.Resolve(Route.Url);
                Logger.Log($"[{Name}] Host: '{Route.Host?.HostName}'");

                Route.Mirror = Most.Web.Factory.Resolve(Route.Host);
                Logger.Log($"[{Name}] Mirror: '{Route.Mirror?.HostName}' ({Web.Host.Address.ToString(Route.Mirror?.AddressList)})");

                Route.Route = Trace(Route.Host);
            }
            catch(Exception e)
            {
                Route.Error = e;
                Logger.Log(e);

                // Connection-type failures map to InternetError; anything else, including an
                // unexpected ping status, maps to TraceError.
                if (TalritraException.Reason.Web.IsConnectionException(e))
                {
                    Result = Model.States.InternetError;
                }
                else
                {
                    Result = Model.States.TraceError;
                }
            }   

            return Result;
        }
        private string Load()
        {
            // The host URL is loaded only when the cache is empty; otherwise the cached value is
            // used as is.
            if (string.IsNullOrEmpty(Most.Web.Host.Cache.Url))
            {
                using (WebClient client = new WebClient())
                {
                    Register(() => { client.CancelAsync(); });

                    Web.Host.Load(client);
                }
            }

            return Web.Host.Cache.Url;
        }
    }
}

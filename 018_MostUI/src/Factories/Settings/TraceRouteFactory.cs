/*
 * Builds the trace-route settings pieces and renders a trace-route model as a FlowDocument.
 * Handler ties a StateMaker to the shared TraceRouteView, ViewModel wraps a model, and View
 * creates a view with a fresh model. Generate picks the document from the model's state: it uses
 * Route for finished traces, Route.Tracing while tracing, and Error or Error.Internet on failure.
 * All user text comes from resource keys held in the nested classes' constants.
 */
using Talritra;
using Talritra.Model;

using Most.Background.TraceRoute;
using Most.UI.View.Settings;
using Most.UI.ViewModel.Settings;

using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Documents;

namespace Most.UI.Factories.Settings
{
    using Model = Most.Background.TraceRoute.Model;

    public static class TraceRouteFactory
    {
        /// <summary>
        /// Produces: <see cref="Most.UI.Handlers.Settings.Handlers"/>
        /// </summary>
        public static UI.Handlers.Settings.Handlers Handler()
        {
            // The view is read from Context.SettingsContext at call time, and each call makes new
            // Handlers and StateMaker objects.
            var stateMaker = new UI.Handlers.Settings.StateMaker() { View = Context.SettingsContext.TraceRouteView };

            var handlers = new UI.Handlers.Settings.Handlers() { StateMaker = stateMaker };

            return handlers;
        }

        /// <summary>
        /// Consumes: <see cref="Background.TraceRoute.Model"/>
        /// </summary>
        public static TraceRouteViewModel ViewModel(Model model = null)
        {
            // A null model, including the default argument, gives no view model at all rather than
            // an empty one.
            if (model is null)
            {
                return null;
            }

            var viewmodel = new TraceRouteViewModel() { Model = model };

            return viewmodel;
        }

        /// <summary>
        /// Produces: <see cref="TraceRouteView"/>
        /// </summary>
        public static TraceRouteView View()
        {
            // The view starts with a new empty model, so its Model is non-null from creation, and
            // SelectTraceRouteItem can reset its state.
            var view = new TraceRouteView() { Model = new Background.TraceRoute.Model() };

            return view;
        }

        public static FlowDocument Generate(Model model)
        {
            FlowDocument document;
            // A null model lands in default, as do Unknown, Tracing and any unlisted state such as
            // Trace; all of them show the tracing message.
            switch (model?.State)
            {
                case Model.States.Unknown:
                case Model.States.Tracing:
                default:
                    document = Route.Tracing.Generate();
                    break;

                // Host name and error may be null here. Error.Generate then formats a null host
                // name and adds no exception paragraphs.
                case Model.States.TraceError:
                    document = Error.Generate(model?.Host?.HostName, model?.Error);
                    break;

                case Model.States.Done:
                // Done and Traced both render the full route report.
                case Model.States.Traced:
                    document = Route.Generate(model);
                    break;

                case Model.States.InternetError:
                    document = Error.Internet.Generate();
                    break;
            }

            return document;
        }

        public static class Route
        {
            public const string HostFormat = "Settings.TraceRoute.Host.Format";
            public const string MirrorFormat = "Settings.TraceRoute.Mirror.Format";
            public const string RouteMessage = "Settings.TraceRoute.Route.Message";
            public const string TracingMessage = "Settings.TraceRoute.Tracing.Message";

            public static FlowDocument Generate(Model model)
            {
                var paragraph = new Paragraph();

                var text = Resources.Format(HostFormat, model?.Host?.HostName);
                paragraph.Inlines.Add(text);
                paragraph.Inlines.Add(new LineBreak());

                // The mirror line shows the mirror host name and its address list, formatted by
                // Web.Host.Address.ToString.
                text = Resources.Format(MirrorFormat, model?.Mirror?.HostName, Web.Host.Address.ToString(model?.Mirror?.AddressList));
                paragraph.Inlines.Add(text);
                paragraph.Inlines.Add(new LineBreak());

                text = Resources.Message(RouteMessage);
                paragraph.Inlines.Add(new Run(text));
                // Generate reaches this only for Done or Traced, so the model is non-null from
                // here on; direct callers must not pass null.
                if (model.Route != null && model.Route.Length > 0)
                {
                    var presentation = string.Join("] [", model.Route.Select(address => address.ToString()));
                    paragraph.Inlines.Add($" [{presentation}]");
                    paragraph.Inlines.Add(new LineBreak());
                }

                // Each information line, and each group of file names under its key, starts after
                // one blank line. Each file group also ends with a blank line.
                if (model.Information is not null)
                {
                    paragraph.Inlines.Add(new LineBreak());
                    foreach (var line in model.Information)
                    {
                        paragraph.Inlines.Add(line);
                        paragraph.Inlines.Add(new LineBreak());
                    }
                }

                if (model.Files is not null)
                {
                    paragraph.Inlines.Add(new LineBreak());
                    foreach (var file in model.Files)
                    {
                        paragraph.Inlines.Add(file.Key);
                        paragraph.Inlines.Add(new LineBreak());

                        foreach (var name in model.Files.ToStrings(file.Key))
                        {
                            paragraph.Inlines.Add(name);
                            paragraph.Inlines.Add(new LineBreak());
                        }

                        paragraph.Inlines.Add(new LineBreak());
                    }
                }

                var document = new FlowDocument() { Blocks = { paragraph } };

                return document;
            }

            public static class Tracing
            {
                /// <summary>
                /// The startup argument that SelectDiagnosisItem passes to the diagnosis process
                /// and that SettingsMenuCommands.Argument.Process matches to open the trace-route
                /// page.
                /// </summary>
                public const string Argument = "/TRACEROUTE";

                public static FlowDocument Generate()
                {
                    var paragraph = new Paragraph();

                    var text = Resources.Message(TracingMessage);
                    paragraph.Inlines.Add(text);

                    var document = new FlowDocument() { Blocks = { paragraph } };

                    return document;
                }
            }
        }

        public static class Error
        {
            public const string Format = "TraceRoute.Error.CannotTrace.Format";

            public static FlowDocument Generate(string hostName, System.Exception error)
            {
                var message = Resources.Format(Format, hostName);

                var document = new FlowDocument();
                var paragraph = new Paragraph();
                paragraph.Inlines.Add(message);
                document.Blocks.Add(paragraph);

                // Walks the InnerException chain from the outermost exception inward, adding one
                // paragraph per exception. A wrapper around one inner exception gives the host
                // message and then two paragraphs.
                while (error is not null)
                {
                    paragraph = Generate(error);
                    document.Blocks.Add(paragraph);
                    error = error.InnerException;
                }

                return document;
            }

            public static Paragraph Generate(System.Exception error)
            {
                // Each paragraph reads the exception's short type name in brackets, followed by
                // its Message.
                var paragraph = new Paragraph() { Inlines = { $"[{error.GetType().Name}] {error.Message}" } };

                return paragraph;
            }

            public static class Internet
            {
                public const string Message = "Talritra.Error.InternetConnection.Message";

                public static FlowDocument Generate()
                {
                    var message = Resources.Message(Message);

                    var document = new FlowDocument();
                    var paragraph = new Paragraph();
                    paragraph.Inlines.Add(message);
                    document.Blocks.Add(paragraph);

                    return document;
                }
            }
        }
    }
}

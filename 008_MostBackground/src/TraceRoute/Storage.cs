/*
 * Runs every trace request on one shared Tracer worker.
 */
namespace Most.Background.TraceRoute
{
    public static class Storage
    {
        private static readonly Tracer tracer = new Tracer();

        public static void Trace(Model model)
        {
            tracer.Run(model);
        }
    }
}

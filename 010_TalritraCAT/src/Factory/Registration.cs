/*
 * Assembles a registration from app data and an event. The hardware id is read from the error
 * monitor's registry setting, and the event hash is written as decimal text, so 0 becomes "0".
 */
using ErrorMonitor = Talritra.Registry.CurrentUser.Software.Talritra.ErrorMonitor;

namespace Talritra.CAT.Factory
{
	public static class Registration
	{
		public static Model.Registration Generate(string app, string version, string id, Model.Event eventModel, Model.Meta meta = null)
		{
			return new Model.Registration
			{
				app_id = app,
				app_version = version,
				hw_id = ErrorMonitor.HardwareId,
				instance_id = id,

				event_type = eventModel.Name,
				event_subtype = eventModel.Action,
				event_time = eventModel.Time,
				event_hash = eventModel.HashCode.ToString(),

				meta = meta
			};
		}
	}
}

/*
 * Supplies the report archive password from the current application settings.
 */
using Most.Engine.Services;

namespace Most.Common.Services.ReportServices.Security
{
    /// <summary>
    /// Пароль архива отчета из настроек приложения
    /// </summary>
    public class ReportSecurityProvider : IReportSecurityProvider
    {
        private readonly ISettingsService _settingsService;

        public ReportSecurityProvider(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Null when no settings are loaded or no password is set; ReportService passes that null
        /// straight to the archiver.
        /// </summary>
        public string GetArchivePassword() => _settingsService.CurrentSettings?.DefaultReportArchivePassword;
    }
}

/*
 * Declares one method that returns the password string for report archives.
 */
namespace Most.Common.Services.ReportServices.Security
{
    public interface IReportSecurityProvider
    {
        string GetArchivePassword();
    }
}

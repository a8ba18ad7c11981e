namespace Most.Common.Services.SystemInfo
{
	/// <summary>
	/// Facts about the running Windows. IsUnsupported marks a system the embedded browser can't
	/// run on, so web pages open in the default browser instead.
	/// </summary>
	public interface IWindowsSystemInfoService
	{
		bool IsUnsupported { get; }
	}
}

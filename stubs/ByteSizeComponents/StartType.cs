// Stand-in for ByteSizeComponents.Services.StartType, the start type of a Windows service in the
// vendor assembly ByteSizeComponents. The values are those Windows keeps in a service's "Start"
// registry value.
namespace ByteSizeComponents.Services
{
	public enum StartType
	{
		Automatic = 2,
		Manual = 3,
		Disabled = 4
	}
}

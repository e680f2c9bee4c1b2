/*
 * Platform enum with one member, Android, whose value is zero.
 */
namespace DRARITEC.Unity.Platform
{
	public enum OperatingSystem
	{
		Android
	}
}

/*
 * Internal network status values Success, Failed, Linking and Closed, numbered from zero.
 */
namespace GameLoader
{
	internal enum NetStatus : int
	{
		Success,
		Failed,
		Linking,
		Closed
	}
}

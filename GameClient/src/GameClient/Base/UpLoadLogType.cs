/*
 * Numbered categories for log uploads, starting at one.
 */
namespace GameClient.Base
{
	internal enum UpLoadLogType
	{
		pkg=1,
		cfg=2,
		initSDK=3,
	}
}

/*
 * Log severity levels run from one to six, and output ways from one to three.
 */
namespace GameLoader
{
	public enum LogLevel : int
	{
		DEBUG = 1,
		INFO = 2,
		WARIN = 3,
		ERROR = 4,
		EXCEPT = 5,
		ALL = 6
	}
	//ログの出力方法
	public enum LogOutputWay : int
	{
		CONSLE = 1,
        FILE = 2,
        ALL = 3
    }
}

/*
 * Declares three file states, Default, New and Modify, numbered from zero.
 */
namespace GameLoader.FileSystem
{
	public enum FileState
	{
		Default,
		New,
		Modify,
	}
}

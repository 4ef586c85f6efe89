/*
 * Kinds of user an entry can name: generic, Windows user, Windows group.
 */
namespace LANNEVEL.BrariZo.Web
{
	public enum UserType
	{
		Generic = 0,
		WindowsUser = 1,
		WindowsGroup = 2
	}
}

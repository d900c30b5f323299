/*
 * A GameModule whose Refresh method does nothing.
 */
namespace Rebellion
{
public class PlaceholderWindow : GameModule
{
	public void Refresh()
	{
	}
}
}

/*
 * Do-nothing service that the locator returns as its fallback; it inherits the base behavior
 * unchanged.
 */
namespace Pelrania
{
	public class NullFacebookService : FacebookService
	{
	}
}

/*
 * Response type with no fields, so nothing from the body is kept.
 */
namespace DesktopBroadcaster.Client.Dto.Response
{
	internal class HelloResponse
	{
	}
}

/*
 * Error body of a failed request; RestClient puts it into ProtocolException.
 */
namespace DesktopBroadcaster.Client.Dto.Response
{
	internal class ErrorResponse
	{
		public string Message { get; set; }
	}
}

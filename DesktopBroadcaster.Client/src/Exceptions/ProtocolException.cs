/*
 * Keeps the status and the parsed error body. A 404 with message "Device not found." reads
 * "Request failed [404] [Device not found.]"; a null error leaves the last brackets empty.
 */
using System;
using System.Net;
using DesktopBroadcaster.Client.Dto.Response;

namespace DesktopBroadcaster.Client.Exceptions
{
	/// <summary>
	/// An unsuccessful answer; a failed connection has status 0.
	/// </summary>
	internal class ProtocolException : Exception
	{
		public ProtocolException(HttpStatusCode statusCode, ErrorResponse error, Exception innerException)
			: base($"Request failed [{(int)statusCode}] [{error?.Message}]", innerException)
		{
			StatusCode = statusCode;
			Error = error;
		}

		public HttpStatusCode StatusCode { get; }

		public ErrorResponse Error { get; }
	}
}

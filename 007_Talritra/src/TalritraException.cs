/*
 * Gives error texts by forwarding resource keys and format arguments to Resources, and picks the
 * message key for an exception. A connection failure found anywhere in the exception's
 * inner-exception chain replaces the caller's default key.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace Talritra
{
	public static class TalritraException
	{
		#region Message

		public static String Message(String key)
		{
			return Resources.Message(key);
		}

		public static String Format(String key, Object value)
		{
			return Resources.Format(key, value);
		}

		public static String Format(String key, Object value1, Object value2)
		{
			return Resources.Format(key, value1, value2);
		}

		public static String Format(String key, Object value1, Object value2, Object value3)
		{
			return Resources.Format(key, value1, value2, value3);
		}

		#endregion

		#region Reason

		public static class Reason
		{
			#region Message

			public static String Message(System.Exception exception, String defaultMessage)
			{
				// Returns a resource key, not text, so the caller resolves it the same way as
				// defaultMessage.
				if (Web.IsConnectionException(exception)) return "Talritra.Error.InternetConnection.Message";
				return defaultMessage;
			}

			#endregion

			#region Web

			public static class Web
			{
				#region Properties

				/// <summary>
				/// A WebException with either of these statuses does not count by itself; any other
				/// status does. For these two the walk goes on into the inner exception.
				/// </summary>
				private static HashSet<WebExceptionStatus> NotConnectionExceptions = new HashSet<WebExceptionStatus>() { WebExceptionStatus.UnknownError, WebExceptionStatus.ProtocolError };

				#endregion

				#region Methods

				public static Boolean IsConnectionException(System.Exception exception)
				{
					// Walks from the outer exception through each InnerException and stops at the
					// first link that counts as a connection failure.
					while (exception != null)
					{
						if (exception is WebException webException)
						{
							if (!NotConnectionExceptions.Contains(webException.Status)) return true;
						}
						else if (exception is HttpRequestException httpRequest)
						{
							return true;
						}
						else if (exception is SocketException socket)
						{
							// A SocketException counts unless its error code is Success.
							if (socket.SocketErrorCode != SocketError.Success) return true;
						}
						exception = exception.InnerException;
					}
					return false;
				}

				#endregion

			}

			#endregion

		}

		#endregion

	}
}

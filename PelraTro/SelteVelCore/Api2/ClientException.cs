/*
 * Turns a network reply into a typed client exception. CreateExceptionFormNetworkReply checks the
 * reply's network and HTTP error flags, and for HTTP errors CreateServerExceptionByErrorCode picks
 * a subclass by the server status code. Each exception keeps its raw text in exceptionMessage,
 * which ToString returns, and gets the reply attached once it is built.
 */
using System;
using System.Text;
using FileExtension.SelteVelCore.ApiNew;

namespace PelraTro.SelteVelCore.Api2
{
    public class ClientException : Exception
    {
        public ErrorNetworkReply reply;
        public string exceptionMessage;

        /// <summary>
        /// The message is copied to exceptionMessage so ToString can return it alone, without the
        /// type name and stack trace that Exception.ToString adds.
        /// </summary>
        public ClientException(string message) : base(message)
        {
            exceptionMessage = message;
        }

        public override string ToString()
        {
            return exceptionMessage;
        }
    }

    public static class ClientExceptionsMaker
    {
        public static ClientException CreateExceptionFormNetworkReply<T>(NetworkReply<T> reply)
        {
            if (reply == null)
            {
                return null;
            }

            // Stays null when the reply has neither error flag, so a successful reply yields null.
            ClientException exception = null;
            if (reply.IsNetworkError)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(reply.WebError);
                exception = new NetworkException(builder.ToString());
            }

            // Checked after the network case, so a reply with both flags ends up with the server
            // exception and not the NetworkException.
            if (reply.IsHttpError)
            {
                exception = CreateServerExceptionByErrorCode(reply);
            }

            if (exception != null)
            {
                exception.reply = reply;
            }

            return exception;
        }

        private static ClientException CreateServerExceptionByErrorCode<T>(NetworkReply<T> reply)
        {
            ClientException exception;
            StringBuilder builder = new StringBuilder();
            // AppendLine adds a newline, so the exception text is the server message followed by a
            // line break.
            builder.AppendLine(reply.ErrorFromServer.message);
            // 401 gives TokenNotFoundException, 500 gives InternalServerError, and any other code,
            // such as 404, gives a plain ServerException.
            switch (reply.ErrorFromServer.StatusCode)
            {
                case 401:
                    exception = new TokenNotFoundException(builder.ToString());
                    break;
                case 500:
                    exception = new InternalServerError(builder.ToString());
                    break;
                default:
                    exception = new ServerException(builder.ToString());
                    break;
            }

            return exception;
        }
    }

    public class NetworkException : ClientException
    {
        public NetworkException(string message) : base(message)
        {
        }
    }

    public class InternalServerError : ServerException
    {
        /// <summary>
        /// Message is overridden with fixed text set in the constructor, while ToString still
        /// returns the server text passed to the base constructor.
        /// </summary>
        public override string Message { get; }

        public InternalServerError(string message) : base(message)
        {
            Message = "Внутренняя ошибка сервера.";
        }
    }

    public class TokenNotFoundException : ServerException
    {
        public override string Message { get; }

        public TokenNotFoundException(string message) : base(message)
        {
            Message = "Токен не найден или уже не используется. Нужно заново авторизоваться.";
        }
    }

    public class ServerException : ClientException
    {
        public ServerException(string message) : base(message)
        {
        }
    }
}

/*
 * Wraps a request result: the typed payload with its status and URL, plus error flags from
 * ErrorNetworkReply that decide whether the reply counts as failed.
 */
using PelraTro.SelteVelCore.Api2;
using Newtonsoft.Json;

namespace FileExtension.SelteVelCore.ApiNew
{
  public class NetworkReply<T> : ErrorNetworkReply
  {
    public T data;
    public WebResponseStatus webResponseStatus;
    public string url;

    public void CastThrowIfError()
    {
      if (HasError)
      {
        // HasError is true when either IsHttpError or IsNetworkError is set; the thrown exception
        // is built from this reply.
        throw ClientExceptionsMaker.CreateExceptionFormNetworkReply(this);
      }
    }
  }

  public class ErrorNetworkReply
  {
    [JsonIgnore] public ServerError ErrorFromServer = null;
    public bool HasError => IsHttpError || IsNetworkError;
    public bool IsHttpError { get; set; }
    public bool IsNetworkError { get; set; }
    public string ServerErrorJson { get; set; }
    public string WebError { get; set; }
  }
}

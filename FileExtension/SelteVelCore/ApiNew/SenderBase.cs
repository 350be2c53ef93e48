/*
 * Base for request senders: each instance gets its own Deserializer and at most one error
 * callback, replaced on each SetErrorHandler call, and reads the server URL from the session on
 * every access.
 */
using System;

namespace FileExtension.SelteVelCore.ApiNew
{
  public abstract class SenderBase
  {
    protected Deserializer Deserializer = new Deserializer();
    private Action<ErrorNetworkReply> _onErrorHandler;
    protected string url => Session.SessionInfo.ServerUrl;

    public void SetErrorHandler(Action<ErrorNetworkReply> OnErrorHandler)
    {
      _onErrorHandler = OnErrorHandler;
    }

    protected void SendErrorToErrorHandler(ErrorNetworkReply error)
    {
      _onErrorHandler?.Invoke(error);
    }
  }
}

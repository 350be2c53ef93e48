/*
 * Server error body; StatusCode prefers status, falls back to errorCode, else null, e.g. a body
 * with only errorCode 401 gives 401.
 */
using Newtonsoft.Json;

namespace FileExtension.SelteVelCore.ApiNew
{
  public class ServerError
  {
    [JsonProperty] private int? status = null;
    [JsonProperty] private int? errorCode = null;

    public int? StatusCode
    {
      get
      {
        if (status != null) return status;
        if (errorCode != null) return errorCode;
        return null;
      }
    }

    public string timestamp;
    public string error;
    public string message;
    public string path;
  }
}

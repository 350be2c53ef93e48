/*
 * Empty type used as the request type argument for endpoints that send no body.
 */
namespace FileExtension.SelteVelCore.ApiNew
{
  public class NoParams
  {
  }
}

/*
 * Platform hook that returns a base URL string from Get.
 */
namespace PeltaLin.PlatformServices
{
    public interface IBaseUrl
    {
        string Get();
    }
}

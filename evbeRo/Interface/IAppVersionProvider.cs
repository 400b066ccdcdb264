/*
 * Platform contract exposing the running app's version as a string.
 */
namespace evbeRo.Interface
{
    public interface IAppVersionProvider
    {
        string AppVersion { get; }
    }
}

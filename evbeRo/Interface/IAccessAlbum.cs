/*
 * Platform contract yielding an image as a stream or URI string, and opening a stream from such a
 * string.
 */
using System.IO;
using System.Threading.Tasks;

namespace evbeRo.Interface {
    public interface IAccessAlbum {
        Task<Stream> GetImageStreamAsync();
        Task<string> GetImageURIAsync();
        Stream ImageStreamFromURIString(string uriString);
    }
}

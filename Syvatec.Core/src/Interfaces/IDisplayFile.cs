/*
 * Declares an asynchronous call that shows a file from its name, extension and content stream.
 */
using System.IO;
using System.Threading.Tasks;


namespace Syvatec.Core.Interfaces
{
    public interface IDisplayFile
    {
        Task ShowAsync(string file_name, string extension, Stream file_stream);
    }
}

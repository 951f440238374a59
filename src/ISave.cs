/*
 * Platform hook that stores a named file from an in-memory stream and its content type.
 */
using System.IO;

namespace belvaLio
{
    public interface ISave
    {
        void Save(string filename, string contentType, MemoryStream stream);
    }
}

using System.ComponentModel.Design;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Policy;
using System.Text.Json.Serialization;
using TagLib;
using static System.Net.Mime.MediaTypeNames;

namespace Obritra.VideoEnums
{
    /// <summary>
    /// Reads and writes a JSON record in the file's comment tag, using TagLib to open the file.
    /// </summary>
    public static class MetadataManager
    {
        /// <summary>
        /// Writes a JSON blob into the "Comment" metadata field of an MP4 file.
        /// </summary>
        /// <param name="filePath">The MP4 file path.</param>
        /// <param name="json">The JSON string to store in the Comment field.</param>
        /// <returns>True if the write succeeded, false otherwise.</returns>
        public static bool WriteJsonComment(string filePath, string json)
        {
            // Any TagLib or IO failure is turned into a false result, so callers must check it
            // instead of catching.
            try
            {
                using (var file = TagLib.File.Create(filePath))
                {
                    // This sets the 'cmt' atom inside the 'moov' metadata.
                    file.Tag.Comment = json;
                    // Save rewrites the file on disk, so the file must not be locked by another
                    // writer.
                    file.Save();
                    // Returning inside the using still disposes the file after Save.
                    return true;
                }
            }
            catch
            {
                // The caller cannot tell a missing file from an unsupported format or a failed
                // save.
                return false;
            }
        }

        /// <summary>
        /// Reads the JSON blob stored in the "Comment" metadata field.
        /// </summary>
        /// <param name="filePath">The MP4 file path.</param>
        /// <returns>The JSON string, or null if not found.</returns>
        public static string? ReadJsonComment(string filePath)
        {
            // A read failure gives null, the same as a file with no comment, so callers cannot
            // tell the two apart.
            try
            {
                using var file = TagLib.File.Create(filePath);
                return file.Tag.Comment; // Will be null if not set
            }
            catch
            {
                return null;
            }
        }
    }
}

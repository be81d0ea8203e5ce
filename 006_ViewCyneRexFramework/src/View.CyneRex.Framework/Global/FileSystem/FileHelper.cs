using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Global.FileSystem
{
    public class FileHelper
    {
        /// <summary>
        /// A valid path for filePath in folder: characters a file name can't hold become replacement,
        /// and a name longer than maxLength is cut (its extension kept when shorter than maxLength).
        /// </summary>
        public string CreatePath(string filePath, string folder, string replacement, int maxLength)
        {
            string name = filePath.StartsWith(folder, StringComparison.Ordinal) ? filePath.Substring(folder.Length) : Path.GetFileName(filePath);
            name = Path.GetInvalidFileNameChars().Aggregate(name, (current, c) => current.Replace(c.ToString(), replacement));
            if (name.Length > maxLength)
            {
                string extension = Path.GetExtension(name);
                if (extension.Length >= maxLength)
                {
                    extension = string.Empty;
                }
                name = name.Substring(0, maxLength - extension.Length) + extension;
            }
            return Path.Combine(folder, name);
        }
    }

    public static class FileExtensions
    {
        /// <summary>
        /// Media type → (subtype, extension)
        /// </summary>
        public static readonly Dictionary<string, List<Tuple<string, string>>> Extensions = new Dictionary<string, List<Tuple<string, string>>>
        {
            { "text", new List<Tuple<string, string>> { Tuple.Create("html", ".html"), Tuple.Create("plain", ".txt"), Tuple.Create("css", ".css"), Tuple.Create("csv", ".csv"), Tuple.Create("xml", ".xml"), Tuple.Create("javascript", ".js") } },
            { "image", new List<Tuple<string, string>> { Tuple.Create("png", ".png"), Tuple.Create("jpeg", ".jpg"), Tuple.Create("gif", ".gif"), Tuple.Create("webp", ".webp"), Tuple.Create("svg+xml", ".svg"), Tuple.Create("x-icon", ".ico") } },
            { "application", new List<Tuple<string, string>> { Tuple.Create("json", ".json"), Tuple.Create("pdf", ".pdf"), Tuple.Create("zip", ".zip"), Tuple.Create("xml", ".xml"), Tuple.Create("javascript", ".js"), Tuple.Create("octet-stream", ".bin") } },
            { "audio", new List<Tuple<string, string>> { Tuple.Create("mpeg", ".mp3"), Tuple.Create("ogg", ".ogg") } },
            { "video", new List<Tuple<string, string>> { Tuple.Create("mp4", ".mp4"), Tuple.Create("webm", ".webm") } },
        };
    }
}

namespace Obritra.VideoEnums
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.RegularExpressions;

    public class VideoInfo
    {
        /// <summary>
        /// A fast check that only looks for a non-empty "Filename" string value in the comment
        /// text. It does not parse the JSON, so it may accept text that CreateFromJson rejects.
        /// </summary>
        public static bool MinimalTest(string filepath)
        {
            bool ret = false;
            // Basic check: Ensure filepath is not null/empty and the file exists
            if (!string.IsNullOrEmpty(filepath) && File.Exists(filepath))
            {
                try
                {
                    string jsonContent = MetadataManager.ReadJsonComment(filepath);

                    if (!string.IsNullOrEmpty(jsonContent))
                    {
                        // Check if the content contains the recognizable "Filename" pattern.
                        // This is a perfectly acceptable minimal test: look for a known key and a non-empty value.
                        // A robust regular expression for this case is not strictly needed if we follow the specified structure.
                        Regex FilenameRegex = new Regex("\"Filename\"\\s*:\\s*\"[^\"]+\"", RegexOptions.IgnoreCase);
                        // The match ignores case, so "filename" also passes.
                        ret = FilenameRegex.IsMatch(jsonContent);
                    }
                    // If the file exists but the comment is null/empty, or the JSON doesn't contain the key, it returns false.
                }
                catch (Exception ex)
                {
                    // A failure to read the file or any exception means the check fails.
                    Debug.WriteLine($"MinimalTest failed for {filepath}: {ex.Message}");
                    ret = false;
                }
            }
            return ret;
        }
        
        /// <summary>
        /// A stricter check than MinimalTest: the comment must parse into a VideoInfo and pass
        /// HasMetaInfo.
        /// </summary>
        public static bool Check4MetaInfo(string filepath)
        {
            bool ret = false;
            // Basic check: Ensure filepath is not null/empty and the file exists
            if (!string.IsNullOrEmpty(filepath) && File.Exists(filepath))
            {
                try
                {
                    // Null here means either no comment or a failed read, and both give false.
                    string jsonContent = MetadataManager.ReadJsonComment(filepath);

                    // Do we have any content
                    if (!string.IsNullOrEmpty(jsonContent))
                    {
                        // Try to convert
                        VideoInfo vI = CreateFromJson(jsonContent);
                        // did it convert AND is it valid
                        ret = (vI != null && vI.HasMetaInfo());
                    }
                    // If the file exists but the comment is null/empty, or the JSON doesn't contain the key, it returns false.
                }
                catch (Exception ex)
                {
                    // A failure to read the file or any exception means the check fails.
                    Debug.WriteLine($"Check4MetaInfo failed for {filepath}: {ex.Message}");
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Checks if a given JSON string can be deserialized into a VideoInfo object 
        /// and if the resulting object has meta information.
        /// </summary>
        /// <param name="jsonString">The JSON string to check.</param>
        /// <returns>True if the JSON is a valid VideoInfo object and HasMetaInfo() returns true; otherwise, false.</returns>
        public static bool HasMetaIfo(string jsonString)
        {
            // Attempt to deserialize the string.
            // We use JsonSerializer.Deserialize, but we don't need to throw the final object away;
            // we use its result for the validation.
            VideoInfo vI;
            try
            {
                vI = JsonSerializer.Deserialize<VideoInfo>(jsonString);
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentNullException)
            {
                // Null or text that is not JSON holds no meta information.
                return false;
            }

            // Check if deserialization was successful AND if the validation method returns true
            return vI != null && vI.HasMetaInfo();
        }


        /// <summary>
        /// Deserialization accepts any integer for an enum, so each enum value is range-checked
        /// against the declared members. For example, a TimeFrom of 7 is rejected because the
        /// largest member is WallClockSelect = 4.
        /// </summary>
        public bool HasMetaInfo()
        {            
            if (string.IsNullOrEmpty(Filename)) return false;
            if (TimeFrom < TimeFromMode.FromVideoStart) return false;
            // Taking the maximum from the enum itself keeps this check correct when members are
            // appended. It assumes the values stay contiguous from 0.
            TimeFromMode maxTimeFrom = Enum.GetValues(typeof(TimeFromMode)).Cast<TimeFromMode>().Max();
            if( TimeFrom > maxTimeFrom) return false;
            // DetectMode is only validated for gun-flash timing. Other modes ignore it.
            if (TimeFrom == TimeFromMode.FromGunFlash)
            {
                if( DetectMode<0) return false;
                VideoDetectMode maxDetect = Enum.GetValues(typeof(VideoDetectMode)).Cast<VideoDetectMode>().Max();                
                if( DetectMode> maxDetect) return false;
            }
            if( TimeFrom == TimeFromMode.WallClockSelect)
            {
                // Wall-clock timing needs both timestamps. DateTime.MinValue is treated as unset,
                // the same as null.
                if( (VideoStart == null) || (VideoStart == DateTime.MinValue)) return false;
                if ((GunTime == null) || (GunTime == DateTime.MinValue)) return false;
                 
            }
            return true;
        }
        /// <summary>
        /// A fresh Guid is made for each new instance. Deserialization overwrites it when the JSON
        /// holds an EventId.
        /// </summary>
        public Guid EventId { get; set; } = Guid.NewGuid();
        public int EventHeatNumber { get; set; } = 1;

        public VideoInfo()
        {
        }

        /// <summary>
        /// Returns null unless the trimmed text starts with '{' and ends with '}'. Text that passes
        /// this check but is not valid JSON still makes Deserialize throw a JsonException.
        /// </summary>
        public static VideoInfo CreateFromJson(string json)
        {
            // Trim comes before the brace checks, so surrounding whitespace in the tag is
            // tolerated.
            json = json.Trim();
            if (string.IsNullOrEmpty(json) || !json.StartsWith("{") || !json.EndsWith("}"))
                return null;

            return JsonSerializer.Deserialize<VideoInfo>(json);
        }

        public string Filename { get; set; }
        public string VideoPath { get; set; }

        public DateTime? VideoStart { get; set; }
        public DateTime? GunTime { get; set; }

        public VideoDetectMode DetectMode { get; set; }

        public TimeFromMode TimeFrom { get; set; }

        /// <summary>
        /// Holds a SHA-256 hash of the file at VideoPath, which is always 32 bytes.
        /// </summary>
        public byte[] Checksum { get; set; }


        public string ToJson()
        {
            JsonSerializerOptions options = new JsonSerializerOptions();
            // Null values such as VideoStart, GunTime and Checksum are left out of the JSON
            // instead of being written as null.
            options.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull;
            options.Converters.Add(new IgnoreEmptyStringConverter());
            // The converter can leave out only the value of an empty string, not its name, which
            // broke the JSON; the resolver leaves out the whole property.
            options.TypeInfoResolver = new System.Text.Json.Serialization.Metadata.DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    typeInfo =>
                    {
                        foreach (var property in typeInfo.Properties.Where(p => p.PropertyType == typeof(string)))
                            property.ShouldSerialize = (_, value) => !string.IsNullOrEmpty((string?)value);
                    }
                }
            };
           
            return JsonSerializer.Serialize<VideoInfo>(this, options);
        }

        public override string ToString()
        {
           return ToJson();
        }
        public void GetCheckSum()
        {
            try
            {
                // FileShare.ReadWrite lets the hash be computed while another process still has
                // the file open for writing.
                using (var stream = new FileStream(VideoPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (SHA256 sha256 = SHA256.Create())
                {
                    Checksum = sha256.ComputeHash(stream);
                }
            }
            catch (IOException ex)
            {
                Console.WriteLine("Error computing checksum: " + ex.Message);
                // On an IO error the checksum becomes 32 zero bytes, the same length as a real
                // hash, instead of null.
                Checksum = new byte[32];
            }
        }
        public class IgnoreEmptyStringConverter : JsonConverter<string>
        {
            public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                return reader.GetString();
            }

            public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    writer.WriteStringValue(value);
                }
            }
        }
    }
    public enum TimeFromMode
    {
        FromVideoStart = 0,
        FromGunSound = 1,
        FromGunFlash = 2,
        ManuallySelect = 3,
        WallClockSelect = 4
    }

    public enum VideoDetectMode
    {
        FromFlash=0,
        FromFrameChange=1,
        FromMotionDetector=2
    }
}

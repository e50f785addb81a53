/*
 * Reads and writes image placement data as JSON with Json.NET. GeoImageBounds holds three float
 * points (center, top-left, bottom-right), and GeoImageTransformation holds a rotation and a
 * vertical compression factor. Both classes use opt-in serialization, so only members marked
 * JsonProperty appear in the JSON. Each class has a string entry point and a file entry point; the
 * file one reads all the text and delegates to the string one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Drawing;
using System.IO;

namespace Bravetec.TilesProcessor
{
    /// <summary>
    /// Because of opt-in serialization, the TopLeft and BottomRight properties are never written;
    /// only the lowercase fields are.
    /// </summary>
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    class GeoImageBounds
    {
        [JsonObject(MemberSerialization.OptIn)]
        internal class TilesPoint
        {
            [JsonProperty]
            internal float x;
            [JsonProperty]
            internal float y;
        }

        [JsonProperty]
        internal TilesPoint center = new TilesPoint();
        [JsonProperty]
        internal TilesPoint topleft = new TilesPoint();
        [JsonProperty]
        internal TilesPoint bottomright = new TilesPoint();

        /// <summary>
        /// The getter truncates toward zero, so a stored x of 12.7 reads as 12 and -3.9 reads as
        /// -3. The setter stores the whole numbers back as floats.
        /// </summary>
        public Point TopLeft { get { return new Point((int)(this.topleft.x), (int)(this.topleft.y)); } set { this.topleft.x = value.X; this.topleft.y = value.Y; } }
        public Point BottomRight { get { return new Point((int)(this.bottomright.x), (int)(this.bottomright.y)); } set { this.bottomright.x = value.X; this.bottomright.y = value.Y; } }

        public static GeoImageBounds DeserializeJsonString(string json)
        {
            // The trace collected here is discarded after deserialization; only SerializeJson
            // prints its trace.
            ITraceWriter traceWriterBounds = new MemoryTraceWriter();
            // Fields absent from the JSON keep their initial values, so a missing center, topleft
            // or bottomright stays a point at (0,0).
            GeoImageBounds imageBounds = JsonConvert.DeserializeObject<GeoImageBounds>(json, new JsonSerializerSettings
            {
                TraceWriter = traceWriterBounds,
                Converters = { new JavaScriptDateTimeConverter() }
            });
            return imageBounds;
        }

        public static GeoImageBounds DeserializeJsonFile(string filePath)
        {
            return DeserializeJsonString(File.ReadAllText(filePath));
        }

        public string SerializeJson()
        {
            ITraceWriter traceWriterBounds = new MemoryTraceWriter();
            string serialized = JsonConvert.SerializeObject(this, new JsonSerializerSettings
            {
                TraceWriter = traceWriterBounds,
                Converters = { new JavaScriptDateTimeConverter() }
            });
            // Writes the collected Json.NET trace messages to the console on every call.
            Console.WriteLine(traceWriterBounds);
            return serialized;
        }

        public override string ToString()
        {
            return "center=[" + this.center.x + "," + this.center.y + "], topleft=[" + this.topleft.x + "," + this.topleft.y + "], bottomright=[" + this.bottomright.x + "," + this.bottomright.y + "]";
        }
    }

    [JsonObjectAttribute(MemberSerialization.OptIn)]
    class GeoImageTransformation
    {
        [JsonProperty]
        internal float rotation;
        /// <summary>
        /// Defaults to 1, and a JSON document without yCompression leaves it at 1 after
        /// deserialization.
        /// </summary>
        [JsonProperty]
        internal float yCompression = 1;

        public static GeoImageTransformation DeserializeJsonString(string json)
        {
            ITraceWriter traceWriterBounds = new MemoryTraceWriter();
            GeoImageTransformation imageTransformations = JsonConvert.DeserializeObject<GeoImageTransformation>(json, new JsonSerializerSettings
            {
                TraceWriter = traceWriterBounds,
                Converters = { new JavaScriptDateTimeConverter() }
            });
            return imageTransformations;
        }

        public static GeoImageTransformation DeserializeJsonFile(string filePath)
        {
            return DeserializeJsonString(File.ReadAllText(filePath));
        }
    }
}

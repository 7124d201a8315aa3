/*
 * Shared helpers. DatetimeJsonConverter reads and writes a DateTime as the local date-time text
 * "yyyy-MM-dd HH:mm:ss" that the web API sends. CommonFun gives the first and the last moment of
 * a date's month.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NET6.Infrastructure.Tools
{
    public class DatetimeJsonConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return DateTime.Parse(reader.GetString(), CultureInfo.InvariantCulture);
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }
    }

    public static class CommonFun
    {
        public static DateTime MonthStart(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime MonthEnd(DateTime date)
        {
            return MonthStart(date).AddMonths(1).AddTicks(-1);
        }
    }
}

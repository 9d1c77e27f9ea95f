using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Common.Utilities
{
    public static class Extensions
    {
        /// <summary>
        /// The date and time as SQLite's datetime() reads it, e.g. "2019-04-01 18:30:00".
        /// </summary>
        public static string ConvertToDbString(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date as SQLite's date() reads it, e.g. "2019-04-01".
        /// </summary>
        public static string ConvertToDbStringDateOnly(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs action on every element, in parallel.
        /// </summary>
        public static void ForEachParallel<T>(this IEnumerable<T> source, Action<T> action)
        {
            Parallel.ForEach(source, action);
        }

        /// <summary>
        /// A copy of value that shares no object with it.
        /// </summary>
        public static T DeepClone<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}

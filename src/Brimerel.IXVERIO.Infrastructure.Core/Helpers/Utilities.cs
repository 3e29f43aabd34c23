using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Brimerel.IXVERIO.Infrastructure.Core.Properties;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    public class Utilities
    {
        private const String DefaultMongoDbHost = "localhost";
        private const String DefaultPayloadDbName = "CommunicationsPayload";

        public static String GetCommunicationsPayloadDbName()
        {
            // Any failure reading the setting falls back to the built-in default instead of
            // throwing.
            try
            {
                return Settings.Default.CommunicationsPayloadDbName;
            }
            catch (Exception)
            {
                return DefaultPayloadDbName;
            }
        }

        public static String GetMongoDbHost()
        {
            try
            {
                return Settings.Default.MongoDbHostName;
            }
            catch (Exception)
            {
                return DefaultMongoDbHost;
            }
        }

        #region Public Methods

        /// <summary>
        /// Handle comparison of double values at the extremes.
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <param name="tolerance"></param>
        /// <returns>true if the values are equal given the specified
        ///          tolerance, false otherwise</returns>
        public static Boolean AreDoublesEqual(Double d1, Double d2,
                                                           Double tolerance = Double.Epsilon)
        {

            // Two infinities are equal only with the same sign, because the subtraction below
            // would give NaN or infinity instead of a zero difference.
            if ((Double.IsInfinity(d1) && Double.IsInfinity(d2)))
            {
                return d1 == d2;
            }
            else if ((Double.IsNaN(d1) && Double.IsNaN(d2)))
            {
                return true;
            }

            return CompareDoubles(d1, d2, tolerance) == 0;
        }

        /// <summary>
        /// Note: this method is very similar to Microsoft's Double.CompareTo,
        ///             only it takes into account a tolerance and should not be used
        ///             to sort.
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <param name="tolerance"></param>
        /// <returns>int</returns>
        public static int CompareDoubles(Double d1, Double d2, Double tolerance = Double.Epsilon)
        {
            Double diff = d1 - d2;

            // A fixed 9E-17 is subtracted before the check, so differences up to that size count
            // as equal even with the default tolerance of Double.Epsilon.
            if (Math.Abs(diff) - 9E-17 <= tolerance)
            {
                // equal in the specified range
                return 0;
            }

            // NaN compares false to 0.0, so a NaN difference that misses the tolerance check
            // returns -1.
            return diff > 0.0 ? 1 : -1;
        }

        /// <summary>
        /// Return true if the specified lists have the same number of elements and every element
        /// of the first list is present in the second, regardless of order.
        /// </summary>
        /// <param name="list1"></param>
        /// <param name="list2"></param>
        /// <returns>Boolean</returns>
        public static Boolean GenericListComparator<T>(List<T> list1, List<T> list2)
        {
            // The same reference, including two nulls, counts as equal before any null check runs.
            if (ReferenceEquals(list1, list2))
            {
                return true;
            }

            if ((list1 == null) || (list2 == null))
            {
                return false;
            }

            if (list1.Count != list2.Count)
            {
                return false;
            }

            // Only membership is checked, not how often a value occurs; [1,1,2] and [1,2,2] have
            // the same count and compare equal.
            return !list1.Where((i, p) => !list2.Contains(i)).Any();
        }

        /// <summary>
        /// Get a connection string for the MongoDB, based on the configured host name.
        /// </summary>
        /// <returns>A string with the fully qualified connection string.</returns>
        public static String MongoDbConnectionString()
        {
            // Only the host is used, so the port and credentials come from the driver defaults.
            return "mongodb://" + GetMongoDbHost();
        }

        /// <summary>
        /// Determine the maximum value for an enumeration passed as a generic parameter
        /// </summary>
        /// <typeparam name="TEnum">Enumeration type</typeparam>
        /// <returns>mixed</returns>
        public static int GetMaxEnumValue<TEnum>()
        {
            try
            {
                // Cast<int> fails for enums whose underlying type is not int; that failure and an
                // empty enum's Max are rethrown with the method name added.
                return Enum.GetValues(typeof(TEnum)).Cast<int>().Max();
            }
            catch (Exception e)
            {
                throw new Exception($"{MethodBase.GetCurrentMethod()}: {e.Message}", e);
            }
        }

        /// <summary>
        /// Determine the minimum value for an enumeration passed as a generic parameter
        /// </summary>
        /// <typeparam name="TEnum">Enumeration type</typeparam>
        /// <returns>mixed</returns>
        public static int GetMinEnumValue<TEnum>()
        {
            try
            {
                return Enum.GetValues(typeof(TEnum)).Cast<int>().Min();
            }
            catch (Exception e)
            {
                throw new Exception($"{MethodBase.GetCurrentMethod()}: {e.Message}", e);
            }
        }

        /// <summary>
        /// Convert a string to a UTF8 byte array
        /// </summary>
        /// <param name="stringToConvert"></param>
        /// <returns>Byte Array</returns>
        /// <exception cref="ArgumentNullException">ArgumentNullException</exception>
        public static Byte[] StringToBytes(String stringToConvert)
        {
            // Null is rejected up front, so callers get an argument error naming the parameter.
            if (stringToConvert == null)
            {
                throw new ArgumentNullException(nameof(stringToConvert));
            }

            return Encoding.UTF8.GetBytes(stringToConvert);
        }

        /// <summary>
        /// Converts a UTF8 byte array containing string data into a
        /// .Net Framework string.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">bytes</exception>
        public static String BytesToString(Byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            return Encoding.UTF8.GetString(bytes);
        }

        #endregion Public Methods

        /// <summary>
        /// Nested aggregate messages are appended recursively, both directly and through
        /// InnerException; every message ends with a newline.
        /// </summary>
        public static String GetAggregateExceptionMessage(AggregateException ae)
        {
            var ret = new StringBuilder(ae.Message + "\n");

            foreach (var exception in ae.InnerExceptions)
            {
                ret.Append(exception.Message + "\n");
                if (exception is AggregateException aggregate)
                {
                    ret.Append(GetAggregateExceptionMessage(aggregate));
                }

                if (exception.InnerException is AggregateException innerAggregate)
                {
                    ret.Append(GetAggregateExceptionMessage(innerAggregate));
                }
            }

            return ret.ToString();
        }
    }
}

/*
 * Converts between DateTime and a double that counts days, and turns native string pointers into
 * managed strings while freeing their memory. A date is encoded as its UTC ticks, one day later,
 * expressed in days; DateTimeFromDouble takes that day off again and returns local time. 0 is
 * reserved as the empty value and decodes to null or DateTime.MinValue. Both directions drop the
 * millisecond component. The string helpers take ownership of the pointer and free it in a finally
 * block, with FreeBSTR or FreeCoTaskMem, even if reading throws.
 */
using System;
using System.Runtime.InteropServices;

namespace Evernote.Core.NativeObjects
{
    public static class Extensions
    {

        /// <summary>
        /// Example: 0001-01-01 00:00 with Kind Utc is trimmed, moved to 0001-01-02, and its ticks
        /// equal exactly one day, giving 1.0; a local date is converted to UTC only after the day
        /// is added.
        /// </summary>
        public static double ToDouble(this DateTime dateTime)
        {
            DateTime date = dateTime.TrimMilliseconds();
            DateTime nextDay = date.AddDays(1);
            TimeSpan ts = TimeSpan.FromTicks(nextDay.ToUniversalTime().Ticks);
            return ts.TotalDays;
        }

        /// <summary>
        /// Uses the same encoding as the non-nullable overload; a missing value encodes as 0, which
        /// DateTimeFromDouble treats as empty.
        /// </summary>
        public static double ToDouble(this DateTime? dateTime)
        {
            if (dateTime.HasValue)
            {
                DateTime date = dateTime.Value.TrimMilliseconds();
                DateTime nextDay = date.AddDays(1);
                TimeSpan ts = TimeSpan.FromTicks(nextDay.ToUniversalTime().Ticks);
                return ts.TotalDays;
            }
            return 0;
        }

        public static DateTime? DateTimeFromDouble(this double date, bool allowNull)
        {
            // 0 becomes null only when the caller asks for it; otherwise it falls through to
            // DateTime.MinValue below.
            if (date == 0 && allowNull)
            {
                return null;
            }
            return DateTimeFromDouble(date);

        }

        public static DateTime DateTimeFromDouble(this double date)
        {
            if (date == 0)
            {
                return DateTime.MinValue;
            }
            TimeSpan ts = TimeSpan.FromDays(date - 1);
            long ticks = ts.Ticks;

            // Clamps the ticks so that inputs below 1 or past the last representable day still
            // build a DateTime rather than making the constructor throw.
            if (ticks < DateTime.MinValue.Ticks)
            {
                ticks = DateTime.MinValue.Ticks;
            }
            else if (ticks > DateTime.MaxValue.Ticks)
            {
                ticks = DateTime.MaxValue.Ticks;
            }

            var datetime = new DateTime(ticks, DateTimeKind.Utc);
            return datetime.TrimMilliseconds().ToLocalTime();
        }

        public static DateTime ToDateTime(this double d)
        {
            return DateTimeFromDouble(d);
        }

        public static DateTime? ToDateTime(this double d, bool allowNull)
        {
            return DateTimeFromDouble(d, allowNull);
        }

        public static DateTime TrimMilliseconds(this DateTime dateTime)
        {
            // Subtracts only the Millisecond component, so 12:00:05.250 becomes 12:00:05.000;
            // ticks finer than a millisecond are kept.
            return dateTime.AddMilliseconds(-dateTime.Millisecond);
        }
        public static string ToStringUniFromBstr(this IntPtr ptr)
        {
            // The BSTR is freed in finally, so the caller must not use the pointer after this
            // call, even when reading fails.
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.FreeBSTR(ptr);
            }
        }
        public static string ToStringUniFromCOAlloc(this IntPtr ptr)
        {
            // A null pointer yields null and is not freed.
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }
        }
        public static string ToStringUniFromCOAlloc(this IntPtr ptr, int len)
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                // len is a count of characters, not bytes; the whole buffer is freed afterwards
                // regardless of len.
                return Marshal.PtrToStringUni(ptr, len);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }
        }

        public static string ToStringAnsiFromCOAlloc(this IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }
        }
    }
}

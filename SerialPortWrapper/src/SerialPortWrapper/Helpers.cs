/*
 * Searches and compares byte ranges inside arrays. The public IndexOf overloads take whole arrays,
 * array-plus-offset-and-length, or ArraySegment values. They check nulls and ranges, then funnel
 * into one of two private scanners: a single-byte linear scan, or a sliding-window sequence match
 * that calls UnsafeEquals at each position. A found index is always absolute within the underlying
 * array, not relative to the supplied offset, and -1 means no match.
 */
using System;

namespace SerialPortWrapper
{
    public static class Helpers
    {
        /// <summary>
        /// Returns true when compareWith occurs in source starting at sourceStartPosition. For
        /// example, source {1,2,3,4}, compareWith {3,4} and start 2 pass the length check (4 is not
        /// below 2+2) and both bytes match. An empty compareWith returns true whenever the start is
        /// not past the end.
        /// </summary>
        public static bool CompareSequence(byte[] source, byte[] compareWith, int sourceStartPosition)
        {
            // Rejects a window that would run past the end of source before any indexing happens.
            // Without this check the loop would throw IndexOutOfRangeException instead of
            // returning false.
            if (source.Length < compareWith.Length + sourceStartPosition)
                return false;

            for (int i = 0; i < compareWith.Length; i++)
            {
                if (source[sourceStartPosition + i] != compareWith[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The segment's Offset and Count are trusted as given and go straight to the scanner
        /// without further range checks.
        /// </summary>
        public static int IndexOf(ArraySegment<byte> buffer, byte value)
        {
            if (buffer.Array == null)
                throw new ArgumentNullException(nameof(buffer));

            return IndexOfImpl(buffer.Array, buffer.Offset, buffer.Count, value);
        }
        public static int IndexOf(byte[] buffer, byte value)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));

            return IndexOfImpl(buffer, 0, buffer.Length, value);
        }
        public static int IndexOf(byte[] buffer, int bufferOffset, int bufferLength, byte value)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            // The offset must point at an existing element, so an offset equal to the array length
            // throws. As a result, a zero-length array fails here even when bufferLength is 0.
            if (bufferOffset < 0 || buffer.Length <= bufferOffset)
                throw new ArgumentOutOfRangeException(nameof(bufferOffset));
            // The range may end exactly at the array end. For example, with a 10-byte array and
            // offset 4, any length from 0 to 6 passes.
            if (bufferLength < 0 || buffer.Length < bufferOffset + bufferLength)
                throw new ArgumentOutOfRangeException(nameof(bufferLength));

            return IndexOfImpl(buffer, bufferOffset, bufferLength, value);
        }

        /// <summary>
        /// The segment overloads unpack into the six-argument IndexOf, so the segments' offsets and
        /// counts get the same range checks as raw arguments.
        /// </summary>
        public static int IndexOf(ArraySegment<byte> buffer, ArraySegment<byte> expression)
        {
            if (buffer.Array == null)
                throw new ArgumentNullException(nameof(buffer));
            if (expression.Array == null)
                throw new ArgumentNullException(nameof(expression));

            return IndexOf(buffer.Array, buffer.Offset, buffer.Count, expression.Array, expression.Offset, expression.Count);
        }
        public static int IndexOf(byte[] buffer, int bufferOffset, int bufferLength, ArraySegment<byte> expression)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (bufferOffset < 0 || buffer.Length <= bufferOffset)
                throw new ArgumentOutOfRangeException(nameof(bufferOffset));
            if (bufferLength < 0 || buffer.Length < bufferOffset + bufferLength)
                throw new ArgumentOutOfRangeException(nameof(bufferLength));
            if (expression.Array == null)
                throw new ArgumentNullException(nameof(expression));

            return IndexOf(buffer, bufferOffset, bufferLength, expression.Array, expression.Offset, expression.Count);
        }
        public static int IndexOf(ArraySegment<byte> buffer, byte[] expression, int expressionOffset, int expressionLength)
        {
            if (buffer.Array == null)
                throw new ArgumentNullException(nameof(buffer));
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));
            if (expressionOffset < 0 || expression.Length <= expressionOffset)
                throw new ArgumentOutOfRangeException(nameof(expressionOffset));
            if (expressionLength < 0 || expression.Length < expressionOffset + expressionLength)
                throw new ArgumentOutOfRangeException(nameof(expressionLength));

            return IndexOf(buffer.Array, buffer.Offset, buffer.Count, expression, expressionOffset, expressionLength);
        }

        /// <summary>
        /// Searches the whole buffer. An empty expression matches at index 0, because the scanner's
        /// zero-length compare succeeds at the first position.
        /// </summary>
        public static int IndexOf(byte[] buffer, byte[] expression)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return IndexOfImpl(buffer, 0, buffer.Length, expression, 0, expression.Length);
        }
        /// <summary>
        /// The expression window is checked, but the buffer is always searched in full from index
        /// 0.
        /// </summary>
        public static int IndexOf(byte[] buffer, byte[] expression, int expressionOffset, int expressionLength)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));
            if (expressionOffset < 0 || expression.Length <= expressionOffset)
                throw new ArgumentOutOfRangeException(nameof(expressionOffset));
            if (expressionLength < 0 || expression.Length < expressionOffset + expressionLength)
                throw new ArgumentOutOfRangeException(nameof(expressionLength));

            return IndexOfImpl(buffer, 0, buffer.Length, expression, expressionOffset, expressionLength);
        }
        /// <summary>
        /// The buffer range is checked, and the expression is always used in full.
        /// </summary>
        public static int IndexOf(byte[] buffer, int bufferOffset, int bufferLength, byte[] expression)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (bufferOffset < 0 || buffer.Length <= bufferOffset)
                throw new ArgumentOutOfRangeException(nameof(bufferOffset));
            if (bufferLength < 0 || buffer.Length < bufferOffset + bufferLength)
                throw new ArgumentOutOfRangeException(nameof(bufferLength));
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            return IndexOfImpl(buffer, bufferOffset, bufferLength, expression, 0, expression.Length);
        }
        public static int IndexOf(byte[] buffer, int bufferOffset, int bufferLength, byte[] expression, int expressionOffset, int expressionLength)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (bufferOffset < 0 || buffer.Length <= bufferOffset)
                throw new ArgumentOutOfRangeException(nameof(bufferOffset));
            if (bufferLength < 0 || buffer.Length < bufferOffset + bufferLength)
                throw new ArgumentOutOfRangeException(nameof(bufferLength));
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));
            if (expressionOffset < 0 || expression.Length <= expressionOffset)
                throw new ArgumentOutOfRangeException(nameof(expressionOffset));
            if (expressionLength < 0 || expression.Length < expressionOffset + expressionLength)
                throw new ArgumentOutOfRangeException(nameof(expressionLength));

            return IndexOfImpl(buffer, bufferOffset, bufferLength, expression, expressionOffset, expressionLength);
        }

        /// <summary>
        /// Naive sliding search: the expression window is compared byte by byte at each start
        /// position until the first full match. The cost is up to bufferLength times
        /// expressionLength comparisons.
        /// </summary>
        private static int IndexOfImpl(byte[] buffer, int bufferOffset, int bufferLength, byte[] expression, int expressionOffset, int expressionLength)
        {
            // If the pattern is longer than the searched range, it can never fit, so the loop is
            // skipped.
            if (bufferLength < expressionLength)
                return -1;

            int end = bufferOffset + bufferLength;
            // The bound keeps the whole window inside the range. For example, with offset 2 and
            // length 5, end is 7; a 3-byte expression is tried at positions 2, 3 and 4. At
            // position 4 the window covers indexes 4 to 6.
            for (int position = bufferOffset; position + expressionLength <= end; position++)
            {
                // The returned position is an array index. A match found at array index 5 with
                // bufferOffset 3 returns 5, not 2.
                if (UnsafeEquals(buffer, position, expression, expressionOffset, expressionLength))
                    return position;
            }

            return -1;
        }
        /// <summary>
        /// Linear scan for the first occurrence of one byte. Callers supply an in-range window, so
        /// no checks are repeated here.
        /// </summary>
        private static int IndexOfImpl(byte[] buffer, int bufferOffset, int bufferLength, byte value)
        {
            int end = bufferOffset + bufferLength;
            for (int i = bufferOffset; i < end; i++)
            {
                if (buffer[i] == value)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Compares two byte ranges for equal length and content, after the same null and range
        /// checks as IndexOf. Those checks include the rule that each offset must address an
        /// existing element.
        /// </summary>
        public static bool Equals(byte[] array1, int offset1, int count1, byte[] array2, int offset2, int count2)
        {
            if (array1 == null)
                throw new ArgumentNullException(nameof(array1));
            if (offset1 < 0 || array1.Length <= offset1)
                throw new ArgumentOutOfRangeException(nameof(offset1));
            if (count1 < 0 || array1.Length < offset1 + count1)
                throw new ArgumentOutOfRangeException(nameof(count1));
            if (array2 == null)
                throw new ArgumentNullException(nameof(array2));
            if (offset2 < 0 || array2.Length <= offset2)
                throw new ArgumentOutOfRangeException(nameof(offset2));
            if (count2 < 0 || array2.Length < offset2 + count2)
                throw new ArgumentOutOfRangeException(nameof(count2));

            // Ranges of different length are unequal, and returning early avoids reading any
            // bytes.
            if (count1 != count2)
                return false;

            return UnsafeEquals(array1, offset1, array2, offset2, count1);
        }

        /// <summary>
        /// Compares length bytes starting at both offsets and stops at the first mismatch. It
        /// relies on callers having validated both windows; otherwise the array indexer throws.
        /// </summary>
        private static bool UnsafeEquals(byte[] array1, int offset1, byte[] array2, int offset2, int length)
        {
            for (int i = 0; i < length; i++)
            {
                var byte1 = array1[offset1 + i];
                var byte2 = array2[offset2 + i];
                if (byte1 != byte2)
                    return false;
            }

            return true;
        }
    }
}

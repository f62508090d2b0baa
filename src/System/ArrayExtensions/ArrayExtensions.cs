/*
 * Visits every element of an array of any rank. ForEach calls the action with the array and the
 * current index vector, then ArrayTraverse.Step advances that vector like an odometer, lowest
 * dimension first. The same Position array is reused and changed between calls, so an action that
 * keeps the indices must copy them.
 */
using System;

namespace System.ArrayExtensions
{
    public static class ArrayExtensions
    {
        public static void ForEach(this Array array, Action<Array, int[]> action)
        {
            // Empty arrays return early because the loop always visits index zero before stepping,
            // which would touch an element that does not exist.
            if (array.LongLength == 0) return;
            ArrayTraverse walker = new ArrayTraverse(array);
            do action(array, walker.Position);
            while (walker.Step());
        }
    }

    internal class ArrayTraverse
    {
        public int[] Position;
        private int[] maxLengths;

        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                maxLengths[i] = array.GetLength(i) - 1;
            }
            Position = new int[array.Rank];
        }

        public bool Step()
        {
            for (int i = 0; i < Position.Length; ++i)
            {
                // Example for a 2x3 array: [1,0] has dimension 0 at its maximum of 1, so dimension
                // 1 goes to 1 and dimension 0 resets, giving [0,1]; after [1,2] Step returns
                // false.
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++)
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}

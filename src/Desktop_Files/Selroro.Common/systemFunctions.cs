/*
 * One shared Random is locked around each draw. RandomNumber takes max first and returns a value
 * from min up to max minus one.
 */
using System;

namespace Selroro.Common
{
    public static class systemFunctions
    {
        private static readonly Random random = new Random();

        public static int RandomNumber(int max, int min)
        {
            lock (random)
            {
                return random.Next(min, max);
            }
        }
    }
}

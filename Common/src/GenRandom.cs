/*
 * Builds a numeric string from the current tick count plus two random multiples of ten, adding
 * between 10,010 and 29,980 ticks.
 */
using System;

namespace Common
{
    public class GenRandom
    {
        public static string GetRandomStr()
        {
            string str = "";
            try
            {
                long l = DateTime.Now.Ticks + new Random().Next(1, 1000) * 10 + new Random().Next(1000, 2000) * 10;
                str = l.ToString();
                
            }
            catch (Exception)
            {
                str = "";
            }
            return str;
        }
    }
}

using System;
using System.Text;

namespace Libs
{
    public static class Utils
    {
        private const string RandomNameChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        private static readonly Random random = new Random();

        /// <summary>
        /// True when more than seconds have passed from since to now.
        /// </summary>
        public static bool ExpiredTimeout(DateTime now, DateTime since, int seconds)
        {
            return (now - since).TotalSeconds > seconds;
        }

        /// <summary>
        /// length random letters and digits.
        /// </summary>
        public static string GetRandomName(int length)
        {
            StringBuilder sb = new StringBuilder(length);
            lock (random)
            {
                for (int i = 0; i < length; i++)
                    sb.Append(RandomNameChars[random.Next(RandomNameChars.Length)]);
            }
            return sb.ToString();
        }
    }
}

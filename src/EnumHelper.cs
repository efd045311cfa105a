using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Libs
{
    /// <summary>
    /// A static class specific for handling enumerated types
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Gets the enum description (most used instead of ToString to clarify information)
        /// </summary>
        public static string GetEnumDescription<T>(T en)
        {

            // Checks typeof(T) and not the runtime value, so T must be the enum type itself.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            // Flag combinations or undefined values find no member and fall back to ToString.
            MemberInfo[] memInfo = en.GetType().GetMember(en.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }

            return en.ToString();
        }
        
        /// <summary>
        /// Similarly to the GetEnumDescription, it takes a String description and reverts to an enumerated type
        /// </summary>
        public static T GetEnumByDescription<T>(string s)
        {
            Type tp = typeof(T);
            // Only the input is trimmed, so the Description attributes must match exactly with no
            // extra spaces. A null s throws here.
            s = s.Trim();

            if (!tp.IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
            
            // The values are boxed so that a description no member has gives null.
            object obj = Enum.GetValues(tp).OfType<T>().Where(x => GetEnumDescription<T>(x) == s).Cast<object>().FirstOrDefault();
            if (obj == null)
            {
                throw new ArgumentException(string.Format("Can't parse the value of {0}", s));
            }
            return (T)obj;
        }
        
    }
}

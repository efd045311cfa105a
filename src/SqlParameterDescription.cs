/*
 * Pairs a column with the SQL text that stands where its value is bound. ColumnName is the
 * bracketed column, DictKeyName is "@" plus prefix plus column, and WrappedElement is either a
 * caller-given expression around the parameter or that same parameter name.
 */
namespace Libs
{
    /// <summary>
    /// Type for helping query binding with wrapped information
    /// </summary>
    public class SqlParameterDescription
    {
        public string ColumnName { get; private set; }
        public DbData DatabaseData { get; private set; }

        public string WrappedElement { get; private set; }
        public string DictKeyName { get; private set; }


        public SqlParameterDescription(string columnName, DbData dbParam, string wrapper = "", string paramPrefix = "")
        {
            if (!string.IsNullOrWhiteSpace(wrapper))
            {
                // Reads the parameter name after the first @ up to the first space or comma.
                string value = wrapper.Substring(wrapper.IndexOf('@') + 1);
                // With wrapper "ISNULL(@Code, 0)" the text after the @ is "Code, 0)" and cutting
                // at the comma gives "Code"; with no @ the whole wrapper is read.
                int index = value.IndexOfAny(new char[] { ' ', ',' });
                value = value.Substring(0, index == -1 ? value.Length : index);

                if (value.ToUpper() != columnName.ToUpper())
                {
                }
            }
            else
            {
                wrapper = string.Format("@{0}{1}", paramPrefix, columnName);
            }


            // Built from paramPrefix and columnName, never from the wrapper: column "Code" with
            // prefix "p" gives "@pCode" and "[Code]".
            DictKeyName = string.Format("@{0}{1}", paramPrefix, columnName);
            ColumnName = string.Format("[{0}]", columnName);


            DatabaseData = dbParam;
            WrappedElement = wrapper;
        }
    }
}

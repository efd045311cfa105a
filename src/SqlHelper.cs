/*
 * Builds SQL text for insert, update and insert-if-absent statements, plus a dictionary of
 * parameter values keyed by each description's DictKeyName. The three public entry points all
 * delegate to Builder with a statement type. Builder assembles the text in two StringBuilders, one
 * for the column list and one for the values list, and then joins them. MakeValueQuery is the
 * shared step that walks the descriptions in order, writing column names and their WrappedElement
 * placeholders with comma separators and optionally recording each value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Libs{
    public static class SqlHelper{
        public static void InsertBuilder(string tableName, List<SqlParameterDescription> parameters, out string generatedQuery, out Dictionary<string, DbData> generatedParameterList){
            Builder(tableName, parameters, out generatedQuery, out generatedParameterList, SqlHelperBuilderType.Insert);
        }

        /// <summary>
        /// idValue is written into the where clause as a literal number rather than as a parameter,
        /// so only idField and idValue pick the row that is updated.
        /// </summary>
        public static void UpdateBuilder(string tableName, List<SqlParameterDescription> parameters, out string generatedQuery, out Dictionary<string, DbData> generatedParameterList, string idField, int idValue){
            Builder(tableName, parameters, out generatedQuery, out generatedParameterList, SqlHelperBuilderType.Update, idField, idValue);
        }

        /// <summary>
        /// The existence test compares every described column, not just idField; idField is only
        /// the column selected inside IF NOT EXISTS.
        /// </summary>
        public static void InsertIfNotExists(string tableName, List<SqlParameterDescription> parameters, out string generatedQuery, out Dictionary<string, DbData> generatedParameterList, string idField){
            Builder(tableName, parameters, out generatedQuery, out generatedParameterList, SqlHelperBuilderType.InsertIfNotExists, idField);
        }

        /// <summary>
        /// Fills generatedParameterList by indexer assignment, so two descriptions with the same
        /// DictKeyName keep only the later value. The idField and idValue defaults are used only
        /// when no value is passed.
        /// </summary>
        private static void Builder(string tableName, List<SqlParameterDescription> parameters, out string generatedQuery, out Dictionary<string, DbData> generatedParameterList, SqlHelperBuilderType type, string idField = "", int idValue = -1){
            StringBuilder queryBuilder = new StringBuilder(5000);
            StringBuilder valueBuilder = new StringBuilder(5000);
            generatedParameterList = new Dictionary<string, DbData>();

            switch (type){
                case SqlHelperBuilderType.Insert:
                    queryBuilder.Append(string.Format("Insert into {0} (", tableName));
                    valueBuilder.Append(") values (");
                    // Example: columns A and B with WrappedElement @a and @b give Insert into T
                    // (A, B) values (@a, @b).
                    MakeValueQuery(queryBuilder, valueBuilder, parameters, generatedParameterList);
                    valueBuilder.Append(")");

                    generatedQuery = queryBuilder.Append(valueBuilder).ToString();
                    break;
                case SqlHelperBuilderType.Update:
                    queryBuilder.Append(string.Format("Update {0} set ", tableName));
                    foreach (var param in parameters){
                        generatedParameterList[param.DictKeyName] = param.DatabaseData;
                        // The final description is found by comparing with parameters.Last() and
                        // gets no trailing comma; for example, A and B yield set A = @a, B = @b.
                        if (parameters.Last() == param){
                            queryBuilder.Append(string.Format("{0} = {1}", param.ColumnName, param.WrappedElement));
                        }
                        else{
                            queryBuilder.Append(string.Format("{0} = {1}, ", param.ColumnName, param.WrappedElement));
                        }
                    }

                    queryBuilder.Append(string.Format(" where {0} = {1}", idField, idValue));
                    // valueBuilder is still empty here, so appending it leaves the update text
                    // unchanged.
                    generatedQuery = queryBuilder.Append(valueBuilder).ToString();
                    break;
                case SqlHelperBuilderType.InsertIfNotExists:
                    queryBuilder.Append(string.Format("IF NOT EXISTS (SELECT {0} FROM {1} WHERE", idField, tableName));
                    foreach (var param in parameters){
                        generatedParameterList[param.DictKeyName] = param.DatabaseData;
                        // The four branches differ only in whether a leading AND is needed and
                        // whether the closing parenthesis of the EXISTS subquery follows this
                        // column; a single description takes both roles.
                        if (parameters.First() == param && parameters.Last() == param){
                            // A DBNull value becomes IS NULL because an equality test against NULL
                            // never matches in SQL, which would make the row always look absent.
                            queryBuilder.Append(string.Format(" {0} {1}) ", param.ColumnName, param.DatabaseData.param == DBNull.Value ? "IS NULL" : "= " + param.WrappedElement));
                        }
                        else if (parameters.First() == param){
                            queryBuilder.Append(string.Format(" {0} {1}", param.ColumnName, param.DatabaseData.param == DBNull.Value ? "IS NULL" : "= " + param.WrappedElement));
                        }
                        else if (parameters.Last() == param){
                            queryBuilder.Append(string.Format(" AND {0} {1}) ", param.ColumnName, param.DatabaseData.param == DBNull.Value ? "IS NULL" : "= " + param.WrappedElement));
                        }
                        else{
                            queryBuilder.Append(string.Format(" AND {0} {1}", param.ColumnName, param.DatabaseData.param == DBNull.Value ? "IS NULL" : "= " + param.WrappedElement));
                        }
                    }

                    queryBuilder.Append(string.Format("BEGIN\r\n                                                                INSERT INTO {0} (", tableName));
                    valueBuilder.Append(") values (");
                    // Null is passed because the WHERE loop above already recorded every value
                    // under the same keys, and the insert reuses those placeholders.
                    MakeValueQuery(queryBuilder, valueBuilder, parameters, null);
                    valueBuilder.Append("); ");
                    queryBuilder.Append(valueBuilder);

                    queryBuilder.Append("END");
                    generatedQuery = queryBuilder.ToString();
                    break;
                default:
                    // Reached only for enum values not handled above; generatedQuery is left
                    // unassigned because the method exits by exception.
                    throw new Exception(string.Format("The SQLHelperBuilderType [{0}] isn't supported", type));
            }
        }

        public static void MakeValueQuery(StringBuilder queryBuilder, StringBuilder valueBuilder, List<SqlParameterDescription> parameters, Dictionary<string, DbData> generatedParameterList){
            foreach (var param in parameters){
                // Callers pass null when they have already filled the dictionary and need only the
                // text.
                if (generatedParameterList != null){
                    generatedParameterList[param.DictKeyName] = param.DatabaseData;
                }
                if (parameters.Last() == param){
                    queryBuilder.Append(param.ColumnName);
                    valueBuilder.Append(param.WrappedElement);
                }
                else{
                    queryBuilder.Append(string.Format("{0}, ", param.ColumnName));
                    valueBuilder.Append(string.Format("{0}, ", param.WrappedElement));
                }
            }
        }
    }
}

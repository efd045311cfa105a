/*
 * Statement kinds with implicit values: Insert is 0, Update is 1 and InsertIfNotExists is 2.
 */
namespace Libs
{
    public enum SqlHelperBuilderType { Insert, Update, InsertIfNotExists }
}

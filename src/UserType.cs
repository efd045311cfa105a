/*
 * The permission profile of a user type. Three flags arrive as integers and count as granted only
 * when exactly 1, while exportVideos arrives already as a bool.
 */
namespace Libs
{
    public struct UserType
    {
        public int typeId;
        public string userTypeName;
        public bool editConfigs;
        public bool assignEvaluations;
        public bool editUsers;
        public bool exportVideos;
        public UserType(int _typeId, string _userTypeName, int _editConfigs, int _assignEvaluations, int _editUsers, bool _exportVideos)
        {
            typeId = _typeId;
            userTypeName = _userTypeName;
            // For example, 1 gives true, while 0, 2 or -1 give false.
            editConfigs = _editConfigs == 1;
            assignEvaluations = _assignEvaluations == 1;
            editUsers = _editUsers == 1;
            exportVideos = _exportVideos;
        }
    }
}

/*
 * A user account record with its permission profile. It also checks whether the logged-in user may
 * edit configuration, and can tell the user through a message box when not.
 */
using System;
using System.Windows.Forms;
using Libs.ResourceLabels;

namespace Libs
{
    public class User
    {
        public int id;
        public string login;
        public UserType type;
        public DateTime logTime;
        public string passwd;
        public bool active;
        /// <summary>
        /// The constructor stores passwd as given; passwordEncrypted is only recorded alongside it.
        /// </summary>
        public bool passwordEncrypted;

        public User(int _id, string _login, string _passwd, UserType _type, System.DateTime _time, bool _isActive, bool _encrypt)
        {
            id = _id;
            login = _login;
            passwd = _passwd;
            type = _type;
            logTime = _time;
            active = _isActive;
            passwordEncrypted = _encrypt;
        }

        /// <summary>
        /// The answer rests only on loggedUser.type.editConfigs; showMsgBox controls only whether
        /// the information dialog appears on refusal.
        /// </summary>
        public static bool ValidateEditConfigsUser(bool showMsgBox, User loggedUser)
        {
            if (!loggedUser.type.editConfigs)
            {
                if (showMsgBox)
                {
                    MessageBox.Show(CommonLabelsMessages.userHasNoPermission, GlobalConst.LBL_INFORMATION,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}

using DesktopBridge;
using Telerik.Windows.Controls;
using System;
using System.Reflection;

namespace ValtaDex.Planner
{
    public class PlannerHomeModel: ViewModelBase
    {
        bool _isLogin;
        public bool IsLogin
        {
            get
            {
                return _isLogin;
            }
            set
            {
                // Comparing first keeps a binding that writes back the same value from raising a
                // second, redundant notification.
                if (_isLogin != value)
                {
                    _isLogin = value;
                    // The lambda form names the property through the compiler, so renaming IsLogin
                    // also renames the notified name.
                    OnPropertyChanged(() => IsLogin);
                }
            }
        }

        string _loginAccount;
        public string LoginAccount
        {
            get
            {
                return _loginAccount;
            }
            set
            {
                if (_loginAccount != value)
                {
                    _loginAccount = value;
                    OnPropertyChanged(() => LoginAccount);
                }
            }
        }

        bool _showLicMessage;
        public bool ShowLicenseMessage
        {
            get
            {
                return _showLicMessage;
            }
            set
            {
                if (_showLicMessage != value)
                {
                    _showLicMessage = value;
                    OnPropertyChanged(() => ShowLicenseMessage);
                }
            }
        }

        string _licMessage;
        public string LicenseMessage
        {
            get
            {
                return _licMessage;
            }
            set
            {
                if(_licMessage != value)
                {
                    _licMessage = value;
                    OnPropertyChanged(() => LicenseMessage);
                }
            }
        }

        string _version;
        public string VersionInfo
        {
            get
            {
                // Setting VersionInfo to null or empty makes the next read rebuild the text rather
                // than return the empty value.
                if (string.IsNullOrEmpty(_version))
                {
                    _version = "Ginger v" + Assembly.GetEntryAssembly().GetName().Version.ToString();

                    if (new Helpers().IsRunningAsUwp())
                    {
                        _version += " Reset";
                    }
                }
                return _version;
            }
            set
            {
                if (_version != value)
                {
                    _version = value;
                    OnPropertyChanged(() => VersionInfo);
                }
            }
        }

        string _copyRightMsg;
        public string CopyRightMessage
        {
            get
            {
                // There is no setter, so once read the text is the fixed literal for the object's
                // lifetime.
                if(string.IsNullOrEmpty(_copyRightMsg))
                {
                    _copyRightMsg = "CopyRights";
                }
                return _copyRightMsg;
            }
        }

        ActionStatusModel _actionStatus;
        public ActionStatusModel ActionStatusModel
        {
            get
            {
                return _actionStatus;
            }
            // Unlike the other setters, this raises no notification, so bound views keep showing
            // the previous object after replacement.
            set
            {
                _actionStatus = value;
            }
        }

        public PlannerHomeModel()
        {
            _loginAccount = string.Empty;
            _licMessage = string.Empty;
            _version = string.Empty;
            _copyRightMsg = string.Empty;
        }
    }
}

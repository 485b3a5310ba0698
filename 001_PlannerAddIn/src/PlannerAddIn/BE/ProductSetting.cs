using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Windows.Forms;

namespace PlannerAddIn.BE
{
    /// <summary>
    /// Static settings store for the add-in. Each property reads its registry value once, keeps it
    /// in a static field, and the setter updates both the field and the registry. A null field
    /// means the value has not been loaded yet.
    /// </summary>
    public class ProductSetting
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static bool? _syncToAppointment;

        private static bool? _syncToTaskReminder;
        private static string _remindWithStartOrDueDate;
        private static string _installationDir;
        private static int? _remindNDaysBefore;
        private static string _reminderTime;
        private static string _accountName;

        private static string _userDefinedField_Id;
        private static string _userDefinedField_Plan;
        private static string _userDefinedField_Bucket;
        private static string _userDefinedField_Checksum;
        private static string _userDefinedField_TaskWrapper;

        private static bool? _attachEmailAsAttachmentInTask;

        private enum LicenseStatus
        {
            Invalid = 0,
            SoonToExpire,
            Valid,
        }

        public static bool SyncToAppointment
        {
            get
            {
                if (_syncToAppointment != null)
                {
                    return _syncToAppointment.Value;
                }

                // GetValue returns the "false" default when the value name is missing. It returns
                // null when the key itself is missing, which the null check covers.
                object val = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.SYNC_TO_APPOINTMENT, "false");
                _syncToAppointment = false;
                // The setter passes a bool, which the registry stores as the string "True" or
                // "False". That is why the comparison ignores case.
                if (val != null && val.ToString().Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    _syncToAppointment = true;
                }

                return _syncToAppointment.Value;
            }
            set
            {
                _syncToAppointment = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.SYNC_TO_APPOINTMENT, value);
            }
        }

        public static bool SyncToTaskReminder
        {
            get
            {
                if (_syncToTaskReminder != null)
                {
                    return _syncToTaskReminder.Value;
                }

                object val = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.SYNC_TO_REMINDER, "false");
                _syncToTaskReminder = false;
                if (val != null && val.ToString().Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    _syncToTaskReminder = true;
                }

                return _syncToTaskReminder.Value;
            }
            set
            {
                _syncToTaskReminder = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.SYNC_TO_REMINDER, value);
            }
        }

        public static string RemindWithStartOrDueDate
        {
            get
            {
                if (_remindWithStartOrDueDate != null)
                {
                    return _remindWithStartOrDueDate;
                }

                // The as-cast gives null for non-string values. Null or empty falls back to
                // REMIND_WITH_DUE, which is cached but not written to the registry.
                _remindWithStartOrDueDate = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.REMIND_WITH_OPTION, "") as string;
                if (string.IsNullOrEmpty(_remindWithStartOrDueDate))
                {
                    _remindWithStartOrDueDate = CommonFunctions.REMIND_WITH_DUE;
                }

                return _remindWithStartOrDueDate;
            }
            set
            {
                _remindWithStartOrDueDate = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.REMIND_WITH_OPTION, value);
            }
        }

        public static string InstallationDir
        {
            get
            {
                if (_installationDir != null)
                {
                    return _installationDir;
                }

                // The environment variables are expanded once per process. This value is never
                // stored in the registry.
                _installationDir = Environment.ExpandEnvironmentVariables(CommonFunctions.INSTALLATION_DIR);
                return _installationDir;
            }
        }

        public static int RemindNDaysBefore
        {
            get
            {
                if (_remindNDaysBefore != null)
                {
                    return _remindNDaysBefore.Value;
                }

                // An int set through the setter comes back as a boxed int. The bool default, a
                // missing key or a non-integer value all fail the as-cast and give 0.
                _remindNDaysBefore = (Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.REMIND_NDAYSBEFORE, false) as int?).GetValueOrDefault(0);
                return _remindNDaysBefore.Value;
            }
            set
            {
                _remindNDaysBefore = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.REMIND_NDAYSBEFORE, value);
            }
        }

        public static string ReminderTime
        {
            get
            {
                if (_reminderTime != null)
                {
                    return _reminderTime;
                }

                // An empty or missing value falls back to REMINDER_TIME_8_AM, which is cached but
                // not written back.
                _reminderTime = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.REMINDER_TIME, "") as string;
                if (string.IsNullOrEmpty(_reminderTime))
                {
                    _reminderTime = CommonFunctions.REMINDER_TIME_8_AM;
                }

                return _reminderTime;
            }
            set
            {
                _reminderTime = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.REMINDER_TIME, value);
            }
        }

        public static string AccountName
        {
            get
            {
                if (_accountName != null)
                {
                    return _accountName;
                }

                // There is no default here. If the key is missing, GetValue returns null, nothing
                // is cached, and the next read goes to the registry again.
                _accountName = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.ACCOUNT_NAME, "") as string;
                return _accountName;
            }
            set
            {
                _accountName = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.ACCOUNT_NAME, value);
            }
        }

        /// <summary>
        /// Checks if provided user Id is a licensed user
        /// </summary>
        public static bool IsLicensedUser(string emailId)
        {
            LicenseInfo licInfo;
            return IsLicensedUser(emailId, out licInfo);
        }

        public static bool IsLicensedUser(string emailId, out LicenseInfo licInfo, bool showConfirmMsg = true)
        {
            return IsLicensedUser(emailId, CommonFunctions.PLANNER_ADDIN_PRODUCT, out licInfo, showConfirmMsg);
        }

        public static bool IsProLicensedUser(string emailId, out LicenseInfo licInfo)
        {
            return IsLicensedUser(emailId, CommonFunctions.PLANNER_ADDIN_PRO_PRODUCT, out licInfo);
        }

        /// <summary>
        /// Returns true for any status other than Invalid. A stored licence is re-registered with
        /// the web service when it is missing, invalid, a trial, or carries a message.
        /// ValidateLicense sets a message for trials and for licences within 15 days of expiry, so
        /// those go back to the service on every check.
        /// </summary>
        public static bool IsLicensedUser(string emailId, string componentName, out LicenseInfo licInfo, bool showConfirmMsg = true)
        {
            Log.Info(emailId);

            // The user match ignores case but the component match is ordinal. A missing or
            // unreadable licence list gives an empty list, so licInfo is null here.
            licInfo = GetAllRegisteredLicenses().FirstOrDefault(c => c.UserId.Equals(emailId, StringComparison.OrdinalIgnoreCase) && c.Component.Equals(componentName));
            // Only the base product asks for consent. The Pro product and callers passing
            // showConfirmMsg false go straight to registration. Answering No returns false without
            // any network call.
            if (licInfo == null && (componentName == CommonFunctions.PLANNER_ADDIN_PRODUCT) && showConfirmMsg)
            {
                if(MessageBox.Show("Thank you for using Planner Add-In for Outlook.\n\n"
                    + "We will generate a license key from " + emailId
                    + ".\nYou will use this to import your schedule and share it with co-workers.", "Window Planner Add-In for Outlook", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    licInfo = new LicenseInfo()
                    {
                        Component = componentName,
                        LicenseMessage = "Planner Add-In will not work with this user account.\n\n"
                                       + "If you would like to use Planner Add-In, please log in to Outlook with a different account, or close Planner Add-in and stop it from loading every time you log in."
                    };
                    return false;
                }
            }

            LicenseStatus status = licInfo != null ? ValidateLicense(licInfo, componentName, emailId) : LicenseStatus.Invalid;
            if (status != LicenseStatus.Valid || licInfo == null || (!string.IsNullOrEmpty(licInfo?.LicenseMessage) || licInfo.IsTrialLicense))
            {
                string errorMsg = string.Empty;
                string strLicInfo = RegisterUser(emailId, componentName, out errorMsg);
                if (!string.IsNullOrEmpty(strLicInfo))
                {
                    licInfo = new LicenseInfo()
                    {
                        LicenseKey = strLicInfo,
                        Component = componentName,
                        UserId = emailId
                    };
                    // The new key is validated before it is stored. A key that validates as
                    // Invalid is not saved, but licInfo keeps it, with any expiry message, for the
                    // caller.
                    status = ValidateLicense(licInfo, componentName, emailId);
                    if (status != LicenseStatus.Invalid)
                    {
                        UpdateLicenseInfo(licInfo);
                    }
                }
                else
                {
                    // An empty error message means the service gave no reason, so a generic one is
                    // shown.
                    errorMsg = string.IsNullOrEmpty(errorMsg) ? "Unable to validate your email address licence. Please try again later." : errorMsg;
                    licInfo = new LicenseInfo()
                    {
                        Component = componentName,
                        LicenseMessage = "Planner Add-In will not work with this user account.\n\n" + errorMsg
                    };
                    return false;
                }
            }

            Log.Info(status);
            // SoonToExpire and Valid both count as licensed. Only Invalid fails.
            if(status == LicenseStatus.Invalid)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns Invalid in these cases: the component or user is empty, one of the three checked
        /// entries is missing, the email or product does not match, the date range does not hold,
        /// or any exception occurs. The product key entry is not checked with ContainsKey, so if it
        /// is missing the lookup throws and the catch returns Invalid.
        /// </summary>
        private static LicenseStatus ValidateLicense(LicenseInfo license, string componentName, string emailId)
        {
            Log.Info("License.Component: " + license.Component + " License.UserId: " + license.UserId);
            if (string.IsNullOrEmpty(license.Component) || string.IsNullOrEmpty(license.UserId))
            {
                return LicenseStatus.Invalid;
            }

            try
            {
                // The old message is cleared first. A leftover message would make IsLicensedUser
                // re-register even a valid licence.
                license.LicenseMessage = string.Empty;
                if (license.LicenseDeatil.ContainsKey(CommonFunctions.LIENCE_KEY_USER_EMAIL) &&
                    license.LicenseDeatil.ContainsKey(CommonFunctions.LIENCE_KEY_START_DATE) &&
                    license.LicenseDeatil.ContainsKey(CommonFunctions.LIENCE_KEY_END_DATE))
                {
                    DateTime? startDate = (license.LicenseDeatil[CommonFunctions.LIENCE_KEY_START_DATE]) as DateTime?;
                    DateTime? endDate = license.LicenseDeatil[CommonFunctions.LIENCE_KEY_END_DATE] as DateTime?;
                    string licEmailId = license.LicenseDeatil[CommonFunctions.LIENCE_KEY_USER_EMAIL] as string;
                    string productKey = license.LicenseDeatil[CommonFunctions.LIENCE_KEY_PRODUCT_KEY] as string;

                    DateTime today = DateTime.Now;
                    // Both date comparisons are strict and use local time, so a check at exactly
                    // the start or end instant is not valid.
                    if (licEmailId.Equals(emailId, StringComparison.OrdinalIgnoreCase) && productKey.Equals(componentName) && today < endDate.Value && today > startDate.Value)
                    {
                        // Days truncates. If the end is 15 days and 23 hours away, Days is 15 and
                        // the warning shows. At 16 days and 1 hour it is 16 and no message is set.
                        TimeSpan daysToExpiry = endDate.Value - today;
                        // Trials are checked before the expiry window, so a trial always carries a
                        // message.
                        if (license.IsTrialLicense)
                        {
                            license.LicenseMessage = "Trial license is valid for " + daysToExpiry.Days.ToString() + " day(s)";
                            return LicenseStatus.Valid;
                        }
                        else if(daysToExpiry.Days >= 0 && daysToExpiry.Days <= 15)
                        {
                            license.LicenseMessage = "Your valid license will expire in " + daysToExpiry.Days.ToString() + " day(s)";
                            return LicenseStatus.Valid;
                        }
                        else
                        {
                            return LicenseStatus.Valid;
                        }
                    }
                    else if (licEmailId.Equals(emailId, StringComparison.OrdinalIgnoreCase) && productKey.Equals(componentName) && today > endDate.Value)
                    {
                        license.LicenseMessage = "Your license validity expired, please manage your license to get a new license";
                    }
                    Log.Error(startDate);
                    Log.Error(endDate);
                    Log.Error(productKey);
                    Log.Error(licEmailId);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return LicenseStatus.Invalid;
        }

        /// <summary>
        /// Blocks the calling thread on the POST. On success it returns the response body read as a
        /// byte array and re-encoded as Base64. On failure it returns null and sets errorMsg:
        /// "Invalid License" when the body is not a byte array, a generic text for a non-success
        /// status, and the exception message when the request itself fails.
        /// </summary>
        private static string RegisterUser(string emailId, string component, out string errorMsg)
        {
            Log.Info(emailId);
            errorMsg = string.Empty;
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add(CommonFunctions.SECRET_KEY_HEADER, CommonFunctions.SECRET_KEY);
                client.DefaultRequestHeaders.Add("X-Api-Key", "<api-key>");

                string content = "{\"EmailId\" : \"" + emailId + "\", \"RequestBy\" : \"" + CommonFunctions.REQUEST_BY_CODE + "\", \"RequestType\" : \"" + component + "\"}";
                HttpRequestMessage postRequest = new HttpRequestMessage(new HttpMethod("POST"), new Uri(CommonFunctions.REGISTER_USER_API_ADDRESS));
                postRequest.Content = new StringContent(content, System.Text.Encoding.UTF8, "application/json");

                try
                {
                    // Because .Result is used, request failures arrive wrapped in an
                    // AggregateException. The message at the catch below is therefore the
                    // wrapper's message.
                    HttpResponseMessage responseMessage = client.SendAsync(postRequest).Result;
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        try
                        {
                            return Convert.ToBase64String(responseMessage.Content.ReadAsAsync<byte[]>().Result);
                        }
                        catch (Exception ex)
                        {
                            // This guard keeps a logging failure from replacing the "Invalid
                            // License" result.
                            try
                            {
                                Log.Error("Invalid License");
                                Log.Error("emailId: " + emailId);
                                Log.Error(ex);
                            }
                            catch { }
                            Log.Error("Invalid License: " + responseMessage.Content.ReadAsStringAsync().Result);
                            errorMsg = "Invalid License";
                            return null;
                        }
                    }
                    // Same guard for the non-success path, so errorMsg is always set before
                    // returning.
                    try
                    {
                        Log.Error("Invalid License");
                        Log.Error("emailId: " + emailId);
                        Log.Error("ReasonPhrase: " + responseMessage.ReasonPhrase);
                        Log.Error("Response: " + responseMessage.Content.ReadAsStringAsync().Result);
                    }
                    catch { }
                    errorMsg = "Unable to validate your email address and licence. Please try again later.";
                    return null;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    errorMsg = "Unable to validate licence, due to error - " + ex.Message;
                }

                return null;
            }
        }

        /// <summary>
        /// Never throws. Any failure or non-success status returns MANAGE_USER_LINK_EMPTY. On
        /// success the returned string is appended to MANAGE_USER_LINK.
        /// </summary>
        public static string GetManageLicenseLink(string emailId)
        {
            try
            {
                Log.Info(emailId);
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add(CommonFunctions.SECRET_KEY_HEADER, CommonFunctions.SECRET_KEY);
                    client.DefaultRequestHeaders.Add("X-Api-Key", "<api-key>");

                    string content = "{\"EmailId\" : \"" + emailId + "\"}";
                    HttpRequestMessage postRequest = new HttpRequestMessage(new HttpMethod("POST"), new Uri(CommonFunctions.GET_MANAGE_USER_API_ADDRESS));
                    postRequest.Content = new StringContent(content, System.Text.Encoding.UTF8, "application/json");

                    HttpResponseMessage responseMessage = client.SendAsync(postRequest).Result;
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        string uid = responseMessage.Content.ReadAsAsync<string>().Result;
                        return CommonFunctions.MANAGE_USER_LINK + uid;
                    }

                    Log.Error("Invalid License");
                    Log.Error("emailId: " + emailId);
                    Log.Error("ReasonPhrase: " + responseMessage.ReasonPhrase);
                    Log.Error("Response: " + responseMessage.Content.ReadAsStringAsync().Result);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return CommonFunctions.MANAGE_USER_LINK_EMPTY;
        }
        
        /// <summary>
        /// All licences are kept as one JSON list in a single registry string. A missing value, an
        /// empty value or JSON that fails to parse all give an empty list.
        /// </summary>
        private static List<LicenseInfo> GetAllRegisteredLicenses()
        {
            List<LicenseInfo> licenseInfo = new List<LicenseInfo>();

            string strLicenseInfo = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.LICENSE_INFO, "") as string;
            if (!string.IsNullOrEmpty(strLicenseInfo))
            {
                try
                {
                    licenseInfo = JsonConvert.DeserializeObject<List<LicenseInfo>>(strLicenseInfo);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            return licenseInfo;
        }

        /// <summary>
        /// This is a read-modify-write of the whole list. It leaves at most one entry per component
        /// and user pair, with the component matched by ordinal comparison and the user ignoring
        /// case.
        /// </summary>
        private static void UpdateLicenseInfo(LicenseInfo newLicenseInfo)
        {
            List<LicenseInfo> licInfo = GetAllRegisteredLicenses();
            licInfo.RemoveAll(c => c.Component.Equals(newLicenseInfo.Component) && c.UserId.Equals(newLicenseInfo.UserId, StringComparison.OrdinalIgnoreCase));
            licInfo.Add(newLicenseInfo);

            Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.LICENSE_INFO, JsonConvert.SerializeObject(licInfo));
        }

        public static string UserDefinedField_Id
        {
            get
            {
                if (_userDefinedField_Id != null)
                {
                    return _userDefinedField_Id;
                }

                _userDefinedField_Id = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.USERDEFINEDFIELD_ID, "") as string;
                if (string.IsNullOrEmpty(_userDefinedField_Id))
                {
                    // Unlike the reminder settings, this assigns through the property setter, so
                    // the default is written to the registry on first read.
                    UserDefinedField_Id = CommonFunctions.USER_DEFIEND_FIELD_ID;
                }

                return _userDefinedField_Id;
            }
            set
            {
                _userDefinedField_Id = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.USERDEFINEDFIELD_ID, value);
            }
        }

        public static string UserDefinedField_Plan
        {
            get
            {
                if (_userDefinedField_Plan != null)
                {
                    return _userDefinedField_Plan;
                }

                _userDefinedField_Plan = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.USERDEFINEDFIELD_PLAN, "") as string;
                if (string.IsNullOrEmpty(_userDefinedField_Plan))
                {
                    UserDefinedField_Plan = CommonFunctions.USER_DEFIEND_FIELD_PLAN;
                }

                return _userDefinedField_Plan;
            }
            set
            {
                _userDefinedField_Plan = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.USERDEFINEDFIELD_PLAN, value);
            }
        }

        public static string UserDefinedField_Bucket
        {
            get
            {
                if (_userDefinedField_Bucket != null)
                {
                    return _userDefinedField_Bucket;
                }

                _userDefinedField_Bucket = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.USERDEFINEDFIELD_BUCKET, "") as string;
                if (string.IsNullOrEmpty(_userDefinedField_Bucket))
                {
                    UserDefinedField_Bucket = CommonFunctions.USER_DEFIEND_FIELD_BUCKET;
                }

                return _userDefinedField_Bucket;
            }
            set
            {
                _userDefinedField_Bucket = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.USERDEFINEDFIELD_BUCKET, value);
            }
        }

        public static string UserDefinedField_Checksum
        {
            get
            {
                if (_userDefinedField_Checksum != null)
                {
                    return _userDefinedField_Checksum;
                }

                _userDefinedField_Checksum = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.USERDEFINEDFIELD_CHECKSUM, "") as string;
                if (string.IsNullOrEmpty(_userDefinedField_Checksum))
                {
                    UserDefinedField_Checksum = CommonFunctions.USER_DEFIEND_FIELD_CHECKSUM;
                }

                return _userDefinedField_Checksum;
            }
            set
            {
                _userDefinedField_Checksum = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.USERDEFINEDFIELD_CHECKSUM, value);
            }
        }

        public static string UserDefinedField_TaskWrapper
        {
            get
            {
                if (_userDefinedField_TaskWrapper != null)
                {
                    return _userDefinedField_TaskWrapper;
                }

                _userDefinedField_TaskWrapper = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.USERDEFINEDFIELD_TASKWRAPPER, "") as string;
                if (string.IsNullOrEmpty(_userDefinedField_TaskWrapper))
                {
                    UserDefinedField_TaskWrapper = CommonFunctions.USER_DEFIEND_FIELD_TASKWRAPPER;
                }

                return _userDefinedField_TaskWrapper;
            }
            set
            {
                _userDefinedField_TaskWrapper = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.USERDEFINEDFIELD_TASKWRAPPER, value);
            }
        }

        public static bool AttachEmailAsAttachmentInTask
        {
            get
            {
                if (_attachEmailAsAttachmentInTask != null)
                {
                    return _attachEmailAsAttachmentInTask.Value;
                }

                // ToString is used here, so a stored "True" or "true" string enables the option.
                string val = Microsoft.Win32.Registry.GetValue(CommonFunctions.KEY_NAME, CommonFunctions.ATTACH_EMAIL, "false")?.ToString() ?? "false";
                _attachEmailAsAttachmentInTask = false;
                if (val.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    _attachEmailAsAttachmentInTask = true;
                }

                return _attachEmailAsAttachmentInTask.Value;
            }
            set
            {
                _attachEmailAsAttachmentInTask = value;
                Microsoft.Win32.Registry.SetValue(CommonFunctions.KEY_NAME, CommonFunctions.ATTACH_EMAIL, value);
            }
        }
    }
}

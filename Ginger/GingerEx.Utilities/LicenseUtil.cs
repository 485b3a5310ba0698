using ElreVan.Utilities;
using GingerEx.Settings;
using Newtonsoft.Json;
using PlannerAddIn.BE;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace GingerEx.Utilities
{
    /// <summary>
    /// The licence checks of the desktop app. A licence is in force while it is within its dates,
    /// is for this machine and its key is confirmed by the licence registration service
    /// (appSettings "LicenseServiceAddress"), which is asked once a run for each key. Without a
    /// licence in force the app does not run; a trial licence limits what it gives.
    /// </summary>
    public static class LicenseUtil
    {
        /// <summary>What a trial's report data tells (ReportDetailData.LicenseMessage).</summary>
        public const string TrialMessage = "Trial version: the results are a preview; exported, printed and sent reports keep the first half of the records.";

        /// <summary>Set by the service: the licence checks are those of the Planner module.</summary>
        public static bool IsPlannerModule;

        /// <summary>The service's answer for each key asked about this run: null when it refused.</summary>
        private static readonly ConcurrentDictionary<string, string> confirmedKeys = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Whether the account holds a valid trial licence of the Planner product (checked as
        /// ProductSetting checks it, with the licence service).
        /// </summary>
        public static bool IsTrialLicense(string office365Account, bool showMessage)
        {
            LicenseInfo licenseInfo;
            return ProductSetting.IsLicensedUser(office365Account, out licenseInfo, showMessage) && licenseInfo.IsTrialLicense;
        }

        public static List<LicenseDetail> GetAllLicenseDetails()
        {
            return LicenseDetail.Load();
        }

        /// <summary>
        /// Registers an imported licence when it is for this machine, its dates can be read and the
        /// licence service confirms its key; the message tells the outcome.
        /// </summary>
        public static bool SaveLicense(LicenseDetail license, ref string message)
        {
            if (string.IsNullOrEmpty(license.LicenseName) || string.IsNullOrEmpty(license.LicenseKey))
            {
                message = "The licence file has no licence name or key.";
                return false;
            }
            if (!string.Equals(license.MachineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                message = "The licence " + license.LicenseName + " is for the machine " + license.MachineName + ", not for this one (" + Environment.MachineName + ").";
                return false;
            }
            DateTime date;
            foreach (string value in new[] { license.ValidFrom, license.ValidTo, license.SupportValidFrom, license.SupportValidTo }.Where(v => !string.IsNullOrEmpty(v)))
            {
                if (!DateTime.TryParseExact(value, LicenseDetail.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    message = "The licence date " + value + " is not a date of the form " + LicenseDetail.DateFormat + ".";
                    return false;
                }
            }
            if (!IsKeyConfirmed(license, ref message))
            {
                return false;
            }
            LicenseDetail.Save(license);
            message = "The licence " + license.LicenseName + " is registered.";
            return true;
        }

        /// <summary>
        /// Whether a licence is in force; a trial's message starts "Trial Valid" and tells its end,
        /// a full licence's is empty, otherwise the message tells why none is in force.
        /// </summary>
        public static bool IsValidTrialorLicensedVersion(ref string message)
        {
            List<LicenseDetail> inForce = GetLicensesInForce(ref message);
            if (inForce.Count == 0)
            {
                return false;
            }
            if (inForce.All(l => l.IsTrialLicense))
            {
                DateTime validTo = inForce.Max(l => LicenseDetail.ParseDate(l.ValidTo));
                message = "Trial Valid till " + validTo.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + " (" + (validTo - DateTime.Today).Days + " day(s) left)";
            }
            else
            {
                message = string.Empty;
            }
            return true;
        }

        /// <summary>Whether a licence in force has support today; otherwise the message tells why not.</summary>
        public static bool IsValidSupportLicensedVersion(ref string message)
        {
            string reason = string.Empty;
            List<LicenseDetail> supported = GetLicensesInForce(ref reason).Where(l => l.IsSupportLicense).ToList();
            if (supported.Count == 0)
            {
                message = "No support licence";
                return false;
            }
            DateTime supportTo = supported.Max(l => LicenseDetail.ParseDate(l.SupportValidTo));
            if (supported.Any(l => LicenseDetail.ParseDate(l.SupportValidFrom) <= DateTime.Today && DateTime.Today <= LicenseDetail.ParseDate(l.SupportValidTo)))
            {
                message = string.Empty;
                return true;
            }
            message = "Support expired on " + supportTo.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            return false;
        }

        /// <summary>Whether a licence in force covers the scope's organisation (a Project licence only its applied scopes).</summary>
        public static bool CheckLicenseForThisFeature(string organizationName, Feature feature, ref string message)
        {
            string reason = string.Empty;
            if (GetLicensesInForce(ref reason).Any(l => Covers(l, organizationName)))
            {
                return true;
            }
            message = "No licence in force covers " + organizationName + " for " + feature + ". " + reason;
            return false;
        }

        /// <summary>Whether the scope runs as a trial: no full licence in force covers it.</summary>
        public static bool IsTrialVersion(ScopeConfig scope, bool showMessage)
        {
            string reason = string.Empty;
            bool isTrial = !GetLicensesInForce(ref reason).Any(l => !l.IsTrialLicense && Covers(l, scope?.OrganizationName));
            if (isTrial && showMessage)
            {
                Tracer.Log(TrialMessage);
            }
            return isTrial;
        }

        private static bool Covers(LicenseDetail license, string organizationName)
        {
            return !string.Equals(license.LicenseType, LicenseDetail.ProjectLicenseType, StringComparison.OrdinalIgnoreCase)
                || license.AppliedScopes.Contains(organizationName, StringComparer.OrdinalIgnoreCase);
        }

        private static List<LicenseDetail> GetLicensesInForce(ref string message)
        {
            List<LicenseDetail> licenses = LicenseDetail.Load();
            List<LicenseDetail> inForce = new List<LicenseDetail>();
            string reason = licenses.Count == 0 ? "No licence is registered. Please register a licence." : string.Empty;
            foreach (LicenseDetail license in licenses)
            {
                if (license.LicenseStatus != "Valid")
                {
                    reason = "The licence " + license.LicenseName + " is " + license.LicenseStatus.ToLowerInvariant() + ". Please register a new licence.";
                }
                else if (!string.Equals(license.MachineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    reason = "The licence " + license.LicenseName + " is for another machine.";
                }
                else if (IsKeyConfirmed(license, ref reason))
                {
                    inForce.Add(license);
                }
            }
            message = reason;
            return inForce;
        }

        /// <summary>Asks the licence service about the licence's key; its answer (what the key states) fills the licence.</summary>
        private static bool IsKeyConfirmed(LicenseDetail license, ref string message)
        {
            string answer = confirmedKeys.GetOrAdd(license.LicenseKey, key => AskLicenseService(license));
            if (answer == null)
            {
                message = "The licence key of " + license.LicenseName + " was not confirmed by the licence service.";
                return false;
            }
            JsonConvert.PopulateObject(answer, license);
            return true;
        }

        private static string AskLicenseService(LicenseDetail license)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string content = JsonConvert.SerializeObject(new { license.LicenseName, license.MachineName, license.LicenseType, license.LicenseKey });
                    HttpResponseMessage response = client.PostAsync(CommonFunctions.LICENSE_SERVICE_ADDRESS + "validate", new StringContent(content, Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
                    string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                    {
                        return body;
                    }
                    Tracer.LogCriticalInfo("Licence " + license.LicenseName + " refused: " + (int)response.StatusCode + " " + body);
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            return null;
        }
    }
}

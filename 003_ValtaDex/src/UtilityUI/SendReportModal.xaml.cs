/*
 * Collects the options for mailing a report and packs them into a SendReportDetails object, left
 * in the public field when the dialog ends with DialogResult true. The options are subject, body,
 * recipients, whether to send the report as body, attachment or both, and the attachment's file
 * name and type. The constructor fills defaults from the report name. The save button validates
 * and copies the editor values into private fields, then either relies on stored mail server
 * settings or asks for server details in a second dialog. The caller should read sendReportDetails
 * only after a true result, because it stays unset otherwise.
 */
using ElreVan.Utilities;
using GingerEx.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GingerEx.Settings;
using MahApps.Metro.Controls;

namespace ValtaDex.UtilityUI
{
    /// <summary>
    /// Interaction logic for SendReportModal.xaml
    /// </summary>
    public partial class SendReportModal : MetroWindow
    {
        //binded values
        public SendReportDetails sendReportDetails;

        //local variables
        string currentReport;
        string mailSubject;
        string fileName;
        List<string> mailIDList;
        FileType fileType;
        /// <summary>
        /// Default bodies for the mail editor; IsValidInputs overwrites them with the editor's text
        /// whenever that text is non-empty.
        /// </summary>
        string plainMailText = "Hi users,"+"\n"+"\n" + "Automation Framework REST API request."+"\n"+"\n"+"Please find the complete Execution summary report attached (HTML file) or navigate the report URL LINK"+"\n"+"\n"+"Regards,"+"\n"+"Ginger Dev Team";
        string htmlMailText = @"Hi users,<br/><br/>Automation Framework REST API request.<br/><br/>Please find the complete Execution summary report attached (HTML file) or navigate the report URL <a href=http://:80/Browse >LINK</a><br/><br/>Regards,<br/>Ginger Dev Team";


        /// <summary>
        /// window constructor
        /// </summary>
        public SendReportModal(string reportName)
        {
            InitializeComponent();

            currentReport = reportName;
            mailTextEditor1.Subject = reportName;
            mailSubject = mailTextEditor1.Subject;

            //Setting the IsMacros control to collapsed so that velocity reporting macros text not visible in UI,but still carry the text.
            mailTextEditor1.IsMacros = Visibility.Collapsed;

            //this mail text user can be control the macros so  updating the macros with ginger license variables
            mailTextEditor1.PlainText = LicenseUtil.IsPlannerModule ? plainMailText : plainMailText.Replace("Ginger", "$licVariables.ProductName");
            // As with PlainText above, outside the planner module a fixed word in the default text
            // is replaced by a license macro placeholder.
            mailTextEditor1.HtmlText = LicenseUtil.IsPlannerModule ? htmlMailText : htmlMailText.Replace("Ginger", "$licVariables.ProductName");
            mailTextEditor1.IsHTMLContent = true;

            //setting Reports File name default
            fileName = reportName.Replace(" ", "_").ToString();
            // Spaces become underscores; for example, a report named "Daily Run Summary" gives
            // "Daily_Run_Summary".
            tbFileName.Text = fileName.ToString();

            // The first entry of the file type list is preselected.
            cmbFileType.SelectedIndex = 0;
            //disable filename and file type as  add attachment is not seleted
            cmbFileType.IsEnabled = false;
            tbFileName.IsEnabled = false;

            Tracer.LogExit();

        }


        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();

            if (IsValidInputs())
            {
                //if server uname,pasw,port provided we paas as null otherwise we get from xml
                if (MailServerSettings.IsMailServerSettingsExist() && MailServerSettings.IsMailServerLastRunSuccess())
                {
                    sendReportDetails = GetSendReportDetails();
                    // Setting DialogResult closes this modal window and makes its ShowDialog
                    // return true.
                    this.DialogResult = true;
                }
                else
                {
                    MailServerConfigLite msc = new MailServerConfigLite();
                    bool? res = msc.ShowDialog();
                    // If the server dialog is cancelled, DialogResult stays unset and this window
                    // stays open, so the user can retry or cancel.
                    if (res == true)
                    {
                        sendReportDetails = GetSendReportDetails();
                        sendReportDetails.MailServerData = msc.MailServerData;
                        this.DialogResult = true;
                    }
                }
                Tracer.LogExit();
            }
            else
            {
                Tracer.LogExit("Invalid inputs");
                return;
            }
            Tracer.LogExit();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            this.DialogResult = false;
            Tracer.LogExit();
        }


        /// <summary>
        /// Besides validating, copies the editor values into the fields that GetSendReportDetails
        /// reads. A blank subject, body or file name keeps the previous value, so the subject falls
        /// back to the report name. Returns false, after showing a message box, when there are no
        /// addresses or neither send option is checked.
        /// </summary>
        private bool IsValidInputs()
        {
            Tracer.LogEntrace();
            bool status = true;

            if (!string.IsNullOrEmpty(mailTextEditor1.Subject))
            {
                mailSubject = mailTextEditor1.Subject;
            }

            if(!string.IsNullOrEmpty(mailTextEditor1.HtmlText))
            {
                htmlMailText = mailTextEditor1.HtmlText;
            }

            if (!string.IsNullOrEmpty(mailTextEditor1.PlainText))
            {
                plainMailText = mailTextEditor1.PlainText;
            }
      
       
            if (!string.IsNullOrEmpty(tbFileName.Text.ToString()))
            {
                fileName = tbFileName.Text;
                Tracer.Log("File name value provided:", fileName);
            }

            mailIDList = emailControl1.GetEmailAddresses();
            Tracer.Log("MailIDList count:", mailIDList.Count);
            if (mailIDList.Count <= 0)
            {
                MessageBox.Show("Please provide one or more mail id's..", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                status = false;
            }
            else
            {
                if (cbADDAttachement.IsChecked.Value || cbReportAsMailText.IsChecked.Value)
                {
                    status = true;
                }
                else
                {
                    MessageBox.Show("Please select atleast one From Send Report As.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    status = false;
                }
            }

            // Computed even when validation fails; GetSendReportDetails is called only after the
            // inputs pass.
            fileType = GetFileType();

            Tracer.LogExit(status);
            return status;
        }


        /// <summary>
        /// Matches the combo box text against the enum names; text that matches none of them, such
        /// as an empty selection, gives Html.
        /// </summary>
        private FileType GetFileType()
        {
            Tracer.LogEntrace(cmbFileType.Text);
            FileType selectedFileType = FileType.Html;
            if (cmbFileType.Text.Equals(FileType.Csv.ToString()))
            {
                selectedFileType = FileType.Csv;
            }
            else if (cmbFileType.Text.Equals(FileType.Excel.ToString()))
            {
                selectedFileType = FileType.Excel;
            }
            else if (cmbFileType.Text.Equals(FileType.Html.ToString()))
            {
                selectedFileType = FileType.Html;
            }
            else if (cmbFileType.Text.Equals(FileType.Pdf.ToString()))
            {
                selectedFileType = FileType.Pdf;
            }
            Tracer.LogExit(selectedFileType);
            return selectedFileType;
        }

        /// <summary>
        /// Builds a new details object from the fields filled by IsValidInputs, so it must run
        /// after a successful IsValidInputs; MailServerData is left unset for btnSave_Click to
        /// fill.
        /// </summary>
        private SendReportDetails GetSendReportDetails()
        {
            Tracer.LogEntrace();

            SendReportDetails sendReportDetails = new SendReportDetails();

            sendReportDetails.MailSubject = mailSubject;
            // Only one body is sent: the HTML text or the plain text, depending on the editor's
            // mode at save time.
            if (mailTextEditor1.IsHTMLContent)
            {
                sendReportDetails.MailBody = htmlMailText;
            }
            else
            {
                sendReportDetails.MailBody = plainMailText;
            }
            sendReportDetails.MailIDList = mailIDList;
            sendReportDetails.CurrentReportType = currentReport;
            sendReportDetails.ReportFileType = fileType;
            sendReportDetails.ReportFileName = fileName;
            sendReportDetails.IsSendReportAsMailBody = cbReportAsMailText.IsChecked.Value;
            sendReportDetails.IsSendReportAsAttachement = cbADDAttachement.IsChecked.Value;

            Tracer.LogExit();
            return sendReportDetails;
        }

        /// <summary>
        /// Enables file name and type only while the attachment box is checked; the else branch
        /// covers the handler running with the box unchecked.
        /// </summary>
        private void cbADDAttachement_Checked(object sender, RoutedEventArgs e)
        {
            if (cbADDAttachement.IsChecked.Value)
            {
                tbFileName.IsEnabled = true;
                cmbFileType.IsEnabled = true;
            }
            else
            {
                tbFileName.IsEnabled = false;
                cmbFileType.IsEnabled = false;
            }
        }

        /// <summary>
        /// Opens the full mail server settings dialog; its result is not read here.
        /// </summary>
        private void btnMailserverSettings_Click(object sender, RoutedEventArgs e)
        {
            MailServerSettingModal ms = new MailServerSettingModal();
            ms.ShowDialog();
        }
    }
}

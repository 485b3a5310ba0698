/*
 * Keeps the task-name label as wide as the new-task-name text box whenever the window is resized.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Graph;
using Newtonsoft.Json;
using PlannerLib;
using PlannerLib.Consent;
using PlannerLib.UI;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerAddIn.UI;
using Formatting = System.Xml.Formatting;
using MessageBox = System.Windows.MessageBox;
using Task = System.Threading.Tasks.Task;
using Label = System.Windows.Controls.Label;

namespace PlannerAddIn
{
    /// <summary>
    /// Interaction logic for UcTask.xaml
    /// </summary>
    public partial class UcTask : MetroWindow
    {
        private void MetroWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The width passes through a string and is parsed back; when the text box is null
                // the string is null, `TryParse` returns false and the label keeps its width.
                if (double.TryParse(tbNewTaskName?.ActualWidth.ToString(), out double width))
                {
                    lbTaskName.Width = width;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}

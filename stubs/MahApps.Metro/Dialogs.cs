// Stand-in for the MahApps.Metro 1.x dialogs (MahApps.Metro.Controls.Dialogs). Instead of overlays inside
// the MetroWindow, each dialog is a plain WPF window owned by it: ShowMessageAsync is a MessageBox,
// ShowMetroDialogAsync shows a CustomDialog modally. Each runs after the caller has yielded (as the real overlays do), so a Closing
// handler that sets Cancel and awaits a dialog works.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative,
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative,
    }

    /// <summary>Base of the project's own dialogs (content such as an input box with OK/Cancel buttons).</summary>
    public class CustomDialog : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(CustomDialog), new PropertyMetadata(null));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }

    public static class DialogManager
    {
        /// <summary>Shows a message box with OK (Affirmative) or OK/Cancel (AffirmativeAndNegative) and
        /// gives the button chosen; closing the box counts as Negative.</summary>
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative)
        {
            var buttons = style == MessageDialogStyle.AffirmativeAndNegative ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            return window.Dispatcher.InvokeAsync(() =>
                MessageBox.Show(window, message, title, buttons) == MessageBoxResult.OK ? MessageDialogResult.Affirmative : MessageDialogResult.Negative).Task;
        }

        /// <summary>Shows the dialog modally over the window; completes when it is hidden or closed.</summary>
        public static Task<bool?> ShowMetroDialogAsync(this MetroWindow window, CustomDialog dialog)
        {
            return window.Dispatcher.InvokeAsync(() =>
            {
                var host = DialogWindow(window, dialog.Title);
                host.Content = dialog;
                try
                {
                    return host.ShowDialog();
                }
                finally
                {
                    host.Content = null;
                }
            }).Task;
        }

        public static Task HideMetroDialogAsync(this MetroWindow window, CustomDialog dialog)
        {
            var host = Window.GetWindow(dialog);
            if (host != null && host != window)
                host.Close();
            return Task.CompletedTask;
        }

        internal static Window DialogWindow(MetroWindow owner, string title)
        {
            var host = new Window
            {
                Title = title ?? owner.Title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner.IsLoaded ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            };
            if (owner.IsLoaded)
                host.Owner = owner;
            return host;
        }
    }

    /// <summary>A progress dialog's controller, which the task windows' Cancel handlers close. No
    /// code in the build shows a progress dialog, so there is none to close.</summary>
    public class ProgressDialogController
    {
        public Task CloseAsync() => Task.CompletedTask;
    }
}

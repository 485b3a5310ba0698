// Stand-in for the MahApps.Metro 1.x dialogs (MahApps.Metro.Controls.Dialogs). Instead of overlays inside
// the MetroWindow, each dialog is a plain WPF window owned by it: ShowMessageAsync is a MessageBox,
// ShowProgressAsync a small non-modal window driven by its controller, ShowMetroDialogAsync shows a
// CustomDialog modally. Each runs after the caller has yielded (as the real overlays do), so a Closing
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

        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message, bool isCancelable = false)
        {
            return window.Dispatcher.InvokeAsync(() => new ProgressDialogController(window, title, message, isCancelable)).Task;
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

    /// <summary>Drives a progress window shown by ShowProgressAsync. Its methods may be called from any thread.</summary>
    public class ProgressDialogController
    {
        private readonly Window window;
        private readonly TextBlock title = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 6) };
        private readonly TextBlock message = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };
        private readonly ProgressBar bar = new ProgressBar { Height = 6, Margin = new Thickness(0, 10, 0, 10), Maximum = 1 };
        private readonly Button cancel = new Button { Content = "Cancel", MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right };
        private bool cancelable;
        private bool closing;

        internal ProgressDialogController(MetroWindow owner, string titleText, string messageText, bool isCancelable)
        {
            window = DialogManager.DialogWindow(owner, titleText);
            window.MinWidth = 320;
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(title);
            panel.Children.Add(message);
            panel.Children.Add(bar);
            panel.Children.Add(cancel);
            window.Content = panel;
            title.Text = titleText;
            message.Text = messageText;
            SetCancelable(isCancelable);
            cancel.Click += (sender, e) => Canceled?.Invoke(this, EventArgs.Empty);
            window.Closing += (sender, e) =>
            {
                if (closing)
                    return;
                e.Cancel = true;
                if (cancelable)
                    Canceled?.Invoke(this, EventArgs.Empty);
            };
            window.Show();
        }

        /// <summary>Raised when the user presses Cancel (or closes the window) while the dialog is cancelable.</summary>
        public event EventHandler Canceled;

        public void SetIndeterminate() => OnWindow(() => bar.IsIndeterminate = true);

        public void SetTitle(string text) => OnWindow(() => title.Text = text);

        public void SetMessage(string text) => OnWindow(() => message.Text = text);

        public void SetCancelable(bool value) => OnWindow(() =>
        {
            cancelable = value;
            cancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        });

        public Task CloseAsync()
        {
            OnWindow(() =>
            {
                closing = true;
                window.Close();
            });
            return Task.CompletedTask;
        }

        private void OnWindow(Action action) => window.Dispatcher.Invoke(action);
    }
}

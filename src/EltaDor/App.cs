/*
 * The program's start, written in code: an Application whose Main opens the main window. The
 * window creates the two view models, RefreshingGui and RefreshingNtripClient, on its dispatcher.
 * Its NTRIP fields start from an NtripProvider's defaults; Connect hands them to the client and
 * connects, Disconnect closes, the check box turns the raw log on and off, and the status text is
 * bound to the client. Freeze freezes the live position and starts the survey, whose bound text
 * then refreshes once a second. Below them the main grid shows GridViewData's rows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace EltaDor
{
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run(new MainWindow());
        }
    }

    public class MainWindow : Window
    {
        public RefreshingGui Gui { get; } = new RefreshingGui();
        public RefreshingNtripClient NtripClient { get; } = new RefreshingNtripClient { NtripScrollViewerActive = true };

        private readonly NtripProvider provider = new NtripProvider();
        private readonly PasswordBox password = new PasswordBox { Width = 100, Margin = new Thickness(4) };

        public MainWindow()
        {
            Title = "EltaDor";
            Width = 900;
            Height = 500;

            var settings = new WrapPanel();
            AddField(settings, "Host", nameof(NtripProvider.ServerHostName));
            AddField(settings, "Port", nameof(NtripProvider.ServerPort));
            AddField(settings, "Mount point", nameof(NtripProvider.ServerMountPoint));
            AddField(settings, "User", nameof(NtripProvider.ServerUsername));
            settings.Children.Add(new Label { Content = "Password" });
            password.Password = provider.ServerPassword;
            settings.Children.Add(password);
            var gga = new CheckBox { Content = "Send GGA every (s)", Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
            gga.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(NtripProvider.SendGgaEnabled)) { Source = provider });
            settings.Children.Add(gga);
            AddField(settings, null, nameof(NtripProvider.SendGgaInterval));
            AddButton(settings, "Connect", NtripConnect);
            AddButton(settings, "Disconnect", () => NtripClient.NtripDisconnect());
            var rawLog = new CheckBox { Content = "Raw log", Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
            // The box shows whether the log is really on: a log that cannot be opened unchecks it.
            rawLog.Checked += (s, e) => rawLog.IsChecked = NtripClient.NtripRawLogEnable();
            rawLog.Unchecked += (s, e) => NtripClient.NtripRawLogDisable();
            settings.Children.Add(rawLog);

            var ntrip = new TextBlock { Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap };
            ntrip.SetBinding(TextBlock.TextProperty, new Binding(nameof(RefreshingNtripClient.ActualNtripResponse)) { Source = NtripClient });

            var surveyPanel = new WrapPanel();
            // The live position comes through the view model's setters from a receiver; freezing
            // copies it and starts the once-a-second refresh of the survey text.
            AddButton(surveyPanel, "Freeze", () =>
            {
                Gui.SetFrozenPositionValues(false, 0);
                Gui.EnablePointSurveyStarted();
            });
            var survey = new TextBlock { Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap };
            survey.SetBinding(TextBlock.TextProperty, new Binding(nameof(RefreshingGui.SurveyPointValuesTextBlockText)) { Source = Gui });
            surveyPanel.Children.Add(survey);

            var grid = new DataGrid { ItemsSource = GridViewData.GenerateDataMainRadGridView(), Margin = new Thickness(8) };

            var panel = new DockPanel();
            foreach (UIElement part in new UIElement[] { settings, ntrip, surveyPanel })
            {
                DockPanel.SetDock(part, Dock.Top);
                panel.Children.Add(part);
            }
            panel.Children.Add(grid);
            Content = panel;
        }

        /// <summary>
        /// Hands the fields to the client as the example does and connects; a host name that does
        /// not resolve leaves the client's message in the status text and does not connect.
        /// </summary>
        private void NtripConnect()
        {
            string ip = NtripClient.SetNtripServerHostName(provider.ServerHostName);
            if (ip.Length == 0)
                return;
            provider.ServerIpAddress = ip;
            provider.ServerPassword = password.Password;
            NtripClient.SetNtripServerIpAddress(provider.ServerIpAddress);
            NtripClient.SetNtripServerPort(provider.ServerPort);
            NtripClient.SetNtripServerMountPoint(provider.ServerMountPoint);
            NtripClient.SetNtripServerUsername(provider.ServerUsername);
            NtripClient.SetNtripServerPassword(provider.ServerPassword);
            NtripClient.SetActualNtripSendGgaEnabled(provider.SendGgaEnabled);
            NtripClient.SetActualNtripSendGgaInterval(provider.SendGgaInterval);
            NtripClient.NtripConnect();
        }

        private void AddField(Panel panel, string label, string property)
        {
            if (label != null)
                panel.Children.Add(new Label { Content = label });
            var box = new TextBox { Width = 100, Margin = new Thickness(4) };
            box.SetBinding(TextBox.TextProperty, new Binding(property) { Source = provider, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            panel.Children.Add(box);
        }

        private static void AddButton(Panel panel, string text, Action click)
        {
            var button = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
            button.Click += (s, e) => click();
            panel.Children.Add(button);
        }
    }
}

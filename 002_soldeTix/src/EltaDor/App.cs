/*
 * The program's start, written in code: an Application whose Main opens the main window. The
 * window creates the two view models, RefreshingGui and RefreshingNtripClient, on its dispatcher
 * and shows their bound texts, the survey point line and the NTRIP status, one above the other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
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

        public MainWindow()
        {
            Title = "EltaDor";
            Width = 800;
            Height = 300;

            var survey = new TextBlock { Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap };
            survey.SetBinding(TextBlock.TextProperty, new Binding(nameof(RefreshingGui.SurveyPointValuesTextBlockText)) { Source = Gui });
            var ntrip = new TextBlock { Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap };
            ntrip.SetBinding(TextBlock.TextProperty, new Binding(nameof(RefreshingNtripClient.ActualNtripResponse)) { Source = NtripClient });

            var panel = new StackPanel();
            panel.Children.Add(survey);
            panel.Children.Add(ntrip);
            Content = panel;
        }
    }
}

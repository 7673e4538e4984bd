/*
 * Opens each of three settings windows as a modal dialog from the main window's buttons, and each
 * handler blocks until its dialog closes.
 */
using System.Windows;
using AviutlfullHD.exe_files;

namespace AviutlfullHD;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void path_setting_button_Click(object sender, RoutedEventArgs e)
    {
        // Setting Owner keeps the dialog in front of the main window and minimizes it along with
        // it.
        new PathSettingWindow { Owner = this }.ShowDialog();
    }

    private void bat_setting_button_Click(object sender, RoutedEventArgs e)
    {
        new BatSettingWindow { Owner = this }.ShowDialog();
    }

    private void f_setting_button_Click(object sender, RoutedEventArgs e)
    {
        new f_setting { Owner = this }.ShowDialog();
    }
}

/*
 * Edits and saves a group of user settings: four checkboxes, a minutes count, and an ffmpeg
 * argument template holding ${input} and ${output} placeholders. f_setting1_Loaded copies the
 * saved values into the controls, and f_setting1_Closing writes them back and saves. Choosing a
 * preset in the combo box fills the template text, and typing in the text box switches the combo
 * to its last, custom entry.
 */
using System.Windows;
using System.Windows.Controls;

namespace AviutlfullHD.exe_files
{
    /// <summary>
    /// f_setting.xaml の相互作用ロジック
    /// </summary>
    public partial class f_setting : Window
    {
        public f_setting()
        {
            InitializeComponent();

            // The order matters: indexes 0 to 4 match the cases in
            // ffmpeg_pre_combo_SelectionChanged, and index 5 is the custom entry, which has no
            // preset text.
            string[] items = { "dynaudnorm", "loudnorm", "acompressor,ratio4" , "acompressor,ratio8" , "acompressor,ratio20" ,"カスタム(Custom)"  };

            foreach (string item in items)
            {
                ffmpeg_pre_combo.Items.Add(item);
            }
        }




        private void f_setting1_Loaded(object sender, RoutedEventArgs e)
        {
            shutdown_check.IsChecked = Properties.Settings.Default.shutdown_check;
            volume_check.IsChecked = Properties.Settings.Default.volume_check;
            compressor_check.IsChecked = Properties.Settings.Default.compressor_check;
            shutdown_minutes.Text = Properties.Settings.Default.shutdown_time.ToString();
            // Setting the index raises SelectionChanged, which writes that preset's text into the
            // box. The next line then restores the saved text, so a custom command survives
            // loading.
            ffmpeg_pre_combo.SelectedIndex = Properties.Settings.Default.ffmpeg_pre_combo;
            ffmpeg_cmp_cmd.Text = Properties.Settings.Default.ffmpeg_cmp_cmd;
            ffmpeg_createwindow.IsChecked = Properties.Settings.Default.ffmpeg_createwindow;
        }

        private void f_setting1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An indeterminate checkbox is stored as false; the same rule holds for the three
            // checkboxes below.
            if (shutdown_check.IsChecked == null)
            {
                Properties.Settings.Default.shutdown_check = false;
            }
            else
            {
                Properties.Settings.Default.shutdown_check = (bool)shutdown_check.IsChecked;
            }


            if (volume_check.IsChecked == null)
            {
                Properties.Settings.Default.volume_check = false;
            }
            else
            {
                Properties.Settings.Default.volume_check = (bool)volume_check.IsChecked;
            }


            if (compressor_check.IsChecked == null)
            {
                Properties.Settings.Default.compressor_check = false;
            }
            else
            {
                Properties.Settings.Default.compressor_check = (bool)compressor_check.IsChecked;
            }

            if (ffmpeg_createwindow.IsChecked == null)
            {
                Properties.Settings.Default.ffmpeg_createwindow = false;
            }
            else
            {
                Properties.Settings.Default.ffmpeg_createwindow = (bool)ffmpeg_createwindow.IsChecked;
            }

            // Text that doesn't parse as an integer is stored as 0; for example "15" saves 15,
            // while "abc" or an empty box saves 0.
            if (int.TryParse(shutdown_minutes.Text, out int result))
            {
                Properties.Settings.Default.shutdown_time = result;
            }
            else
            {
                Properties.Settings.Default.shutdown_time = 0;
            }

            Properties.Settings.Default.ffmpeg_cmp_cmd = ffmpeg_cmp_cmd.Text;
            Properties.Settings.Default.ffmpeg_pre_combo = ffmpeg_pre_combo.SelectedIndex;

            Properties.Settings.Default.Save();
        }



        /// <summary>
        /// Only indexes 0 to 4 write text; the custom index 5, or no selection, leaves whatever is
        /// already in the box.
        /// </summary>
        private void ffmpeg_pre_combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (ffmpeg_pre_combo.SelectedIndex)
            {
                case 0:
                    ffmpeg_cmp_cmd.Text = "-i ${input} -af dynaudnorm -c:v copy ${output}";
                    break;
                case 1:
                    // 内容を更新
                    ffmpeg_cmp_cmd.Text = "-i ${input} -af \"loudnorm=I=-14\" -c:v copy ${output}";
                    break;
                case 2:
                    ffmpeg_cmp_cmd.Text = "-i ${input} -af acompressor=threshold=-21dB:ratio=4:makeup=3:attack=5:release=100 ${output} ";
                    break;
                case 3:
                    ffmpeg_cmp_cmd.Text = "-i ${input} -af acompressor=threshold=-21dB:ratio=8:makeup=3:attack=5:release=100 ${output} ";
                    break;
                case 4:
                    ffmpeg_cmp_cmd.Text = "-i ${input} -af acompressor=threshold=-21dB:ratio=20:makeup=3:attack=5:release=100 ${output} ";
                    break;
            }
        }

        private void ffmpeg_cmp_cmd_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any key press in the box, including navigation keys, selects the custom entry.
            // Because SelectionChanged has no case for index 5, the typed text is not overwritten.
            ffmpeg_pre_combo.SelectedIndex = 5;
        }

        private void shutdown_minutes_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}

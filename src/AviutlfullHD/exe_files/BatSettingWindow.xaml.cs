/*
 * Keeps a table of up to MaxRows rows, each holding one video file path and two folder paths
 * (Former and Output), and saves it between runs. Cells can't be typed into: a click on a cell
 * opens a file or folder picker for that column. Window_Loaded decodes three string settings with
 * ConvertTo2DArray and writes the values into the rows. Window_Closing encodes the rows back with
 * ConvertTo1DString and saves them together with the batch checkbox. Entry i of each setting
 * belongs to grid row i. The table can also be exported to CSV and imported from it, with
 * ParseCsvLine splitting quoted fields.
 */
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AviutlfullHD.exe_files
{
    /// <summary>
    /// BatSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BatSettingWindow : Window
    {
        /// <summary>
        /// The grid's ItemsSource. Index i here lines up with index i of each of the three settings
        /// arrays on load and on save.
        /// </summary>
        public ObservableCollection<DataGrid1Row> DataGrid1Rows { get; set; }

        /// <summary>
        /// One table row. Each setter raises PropertyChanged only when the value actually changes,
        /// which lets the bound cell redraw after a dialog writes to it.
        /// </summary>
        public class DataGrid1Row : System.ComponentModel.INotifyPropertyChanged
        {
            private string? _filepath;
            private string? _former;
            private string? _output;

            public string? Filepath
            {
                get => _filepath;
                set
                {
                    if (_filepath != value)
                    {
                        _filepath = value;
                        OnPropertyChanged(nameof(Filepath));
                    }
                }
            }

            public string? Former
            {
                get => _former;
                set
                {
                    if (_former != value)
                    {
                        _former = value;
                        OnPropertyChanged(nameof(Former));
                    }
                }
            }

            public string? Output
            {
                get => _output;
                set
                {
                    if (_output != value)
                    {
                        _output = value;
                        OnPropertyChanged(nameof(Output));
                    }
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Only column widths and the scroll-bar mode are set here; the rows themselves are created
        /// later, in Window_Loaded.
        /// </summary>
        public BatSettingWindow()
        {
            InitializeComponent();
            DataGrid1Rows = new ObservableCollection<DataGrid1Row>();
            DataGrid1.ItemsSource = DataGrid1Rows;
            DataGrid1.AutoGeneratingColumn += DataGrid1_AutoGeneratingColumn;
            AdjustColumnWidth();

            CheckScrollBar();
        }
        /// <summary>
        /// Row cap: AddRow stops adding at this count, ConvertTo2DArray and Window_Closing size
        /// their arrays to it, and import and reset fill the table up to it.
        /// </summary>
        private const int MaxRows = 1024;

        /// <summary>
        /// Scratch arrays that Window_Closing fills with one column's values before encoding them.
        /// </summary>
        string[] filepath_1D;
        string[] former_1D;
        string[] output_1D;

        /// <summary>
        /// Decoded settings used by Window_Loaded; slots after the last saved value stay null.
        /// </summary>
        string[] filepath_2D;
        string[] former_2D;
        string[] output_2D;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            batch_check.IsChecked = Properties.Settings.Default.batch_check;

            // Each setting is decoded into MaxRows slots; for example ">a<><" gives "a", then "",
            // then nulls.
            filepath_2D = ConvertTo2DArray(Properties.Settings.Default.f_filepath_bat);
            former_2D = ConvertTo2DArray(Properties.Settings.Default.f_formerpath_bat);
            output_2D = ConvertTo2DArray(Properties.Settings.Default.f_outputpath_bat);

            // The first row must exist before the loop, because each pass writes row i before
            // adding. Each AddRow inside the loop then supplies the row the next index needs,
            // until the MaxRows cap stops further adding.
            AddRow();

            for (int i = 0; i < MaxRows; i++)
            {
                DataGrid1Rows[i].Filepath = filepath_2D[i];
                AddRow();
            }
            // The rows already exist at this point, so the Former and Output passes only write
            // values; a null slot leaves that cell empty.
            for (int i = 0; i < MaxRows; i++)
            {
                DataGrid1Rows[i].Former = former_2D[i];
            }
            for (int i = 0; i < MaxRows; i++)
            {
                DataGrid1Rows[i].Output = output_2D[i];
            }
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The arrays are sized MaxRows. A cell never picked is saved as an empty entry, so
            // every value keeps its row.
            filepath_1D = new string[MaxRows];
            former_1D = new string[MaxRows];
            output_1D = new string[MaxRows];

            for (int i = 0; i < DataGrid1Rows.Count; i++)
            {
                filepath_1D[i] = DataGrid1Rows[i].Filepath ?? "";
            }
            for (int i = 0; i < DataGrid1Rows.Count; i++)
            {
                former_1D[i] = DataGrid1Rows[i].Former ?? "";
            }
            for (int i = 0; i < DataGrid1Rows.Count; i++)
            {
                output_1D[i] = DataGrid1Rows[i].Output ?? "";
            }

            // Each array becomes a run of ">value<" pieces, which ConvertTo2DArray splits apart
            // again on the next load.
            Properties.Settings.Default.f_filepath_bat = ConvertTo1DString(filepath_1D);
            Properties.Settings.Default.f_formerpath_bat = ConvertTo1DString(former_1D);
            Properties.Settings.Default.f_outputpath_bat = ConvertTo1DString(output_1D);

            // An indeterminate checkbox is stored as false.
            if (batch_check.IsChecked == null)
            {
                Properties.Settings.Default.batch_check = false;
            }
            else
            {
                Properties.Settings.Default.batch_check = (bool)batch_check.IsChecked;
            }

            Properties.Settings.Default.Save();
        }

        private void Window_Closed(object sender, EventArgs e)
        {

        }


        private void DataGrid1_AutoGeneratingColumn(object? sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // すべての列の幅を1対1の比率に設定
            e.Column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
        }

        /// <summary>
        /// Column widths and the scroll-bar mode are applied again on every resize.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustColumnWidth();
            
            CheckScrollBar();
        }
        private void AdjustColumnWidth()
        {
            // 1:1 の比率で各列の幅を設定
            DataGrid1.Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            DataGrid1.Columns[1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
        }

        /// <summary>
        /// The vertical scroll bar is forced visible only when the grid holds more than MaxRows
        /// items; otherwise WPF shows it when needed.
        /// </summary>
        private void CheckScrollBar()
        {
            if (DataGrid1.Items.Count > MaxRows)
            {
                DataGrid1.VerticalScrollBarVisibility = ScrollBarVisibility.Visible; // スクロールバーを表示
            }
            else
            {
                DataGrid1.VerticalScrollBarVisibility = ScrollBarVisibility.Auto; // スクロールバーを自動表示
            }
        }

        /// <summary>
        /// A click opens a picker instead of an editor. The handler climbs the visual tree from the
        /// clicked element to the enclosing DataGridCell; it ends with null when the click was
        /// outside any cell, for example on a header. The column's display index decides what is
        /// set: 0 sets a file, 1 sets the Former folder and 2 sets the Output folder.
        /// </summary>
        private void DataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell? cell = null;
            DependencyObject? source = e.OriginalSource as DependencyObject;

            while (source != null && !(source is DataGridCell))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            if (source != null && source is DataGridCell)
            {
                cell = source as DataGridCell;
            }

            if (cell != null)
            {
                var rowData = (DataGrid1Row)cell.DataContext;

                if (cell.Column.DisplayIndex == 0)
                {
                    var openFileDialog = new OpenFileDialog();
                    openFileDialog.Filter = "動画ファイル" + "|*.avi;*.mpg;*.mpeg;*.mp4;*.flv;*.mkv;*.mov;*.wma;*.wmv;*.dv;*.gif;*.webm;*.webp;*.m2ts;*.ts" + "|全てのファイル (*.*)|*.*";
                    // Cancelling the dialog leaves the old value in place.
                    if (openFileDialog.ShowDialog() == true)
                    {
                        rowData.Filepath = openFileDialog.FileName;
                    }
                }
                else if (cell.Column.DisplayIndex == 1)
                {
                    string? selectedPath = BrowseFolder();
                    // A cancelled folder dialog returns null, so the old value stays.
                    if (!string.IsNullOrEmpty(selectedPath))
                    {
                        rowData.Former = selectedPath;
                    }
                }
                else if (cell.Column.DisplayIndex == 2)
                {
                    string? selectedPath = BrowseFolder();
                    if (!string.IsNullOrEmpty(selectedPath))
                    {
                        rowData.Output = selectedPath;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the Windows Forms folder dialog and returns the chosen path only on OK; any other
        /// result gives null. The using block disposes the dialog in both cases.
        /// </summary>
        private string? BrowseFolder()
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return folderBrowserDialog.SelectedPath;
                }
            }
            return null;
        }


        /// <summary>
        /// Appends an empty row unless the grid already holds MaxRows items, so callers can call it
        /// without checking; extra calls at the cap do nothing.
        /// </summary>
        private void AddRow()
        {
            if (DataGrid1.Items.Count < MaxRows)
            {
                DataGrid1Rows.Add(new DataGrid1Row { });

                CheckScrollBar();
            }
        }

        /// <summary>
        /// Adds a row only when the selection is on the last row, so reaching the end of the table
        /// puts an empty row below it.
        /// </summary>
        private void AddRowIfNeeded()
        {
            // 最後の行が選択された場合、新しい行を追加
            if (DataGrid1.SelectedIndex == DataGrid1.Items.Count - 1)
            {
                AddRow();
            }
        }

        /// <summary>
        /// After confirmation, removes every row and refills the table with MaxRows empty rows;
        /// answering No leaves the table untouched.
        /// </summary>
        private void ResetTable()
        {
            MessageBoxResult result = MessageBox.Show("表をリセットしますか？", "確認", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                DataGrid1Rows.Clear();
                for (int i = 0; i < MaxRows; i++)
                {
                    AddRow();
                }
            }
        }

        // エクスポート
        private void table_export_Click(object sender, RoutedEventArgs e)
        {
            // Wraps a value in double quotes and doubles any quote inside it, so commas and quotes
            // survive. For example, ab"c becomes "ab""c", and null becomes "".
            string Escape(string? value)
            {
                return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV ファイル (*.csv)|*.csv|すべてのファイル (*.*)|*.*",
                FileName = "export.csv"
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                // Overwrites the chosen file as UTF-8, starting with a header line that import
                // skips.
                using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName, false, System.Text.Encoding.UTF8))
                {
                    writer.WriteLine("Filepath,Former,Output");

                    foreach (var row in DataGrid1Rows)
                    {
                        // Rows whose three values are all blank are left out. The CSV therefore
                        // keeps only filled rows, in order, without their grid positions; import
                        // places them from the top.
                        if (!string.IsNullOrWhiteSpace(row.Filepath) ||
                            !string.IsNullOrWhiteSpace(row.Former) ||
                            !string.IsNullOrWhiteSpace(row.Output))
                        {
                            string line = string.Join(",", new[]
                            {
                                Escape(row.Filepath),
                                Escape(row.Former),
                                Escape(row.Output)
                            });

                            writer.WriteLine(line);
                        }
                    }
                }
            }
        }

        // インポート
        private void table_import_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "CSVファイル (*.csv)|*.csv|すべてのファイル (*.*)|*.*"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // Rows are built in a separate collection and swapped in only after the whole file
                // has been read, so an error while reading leaves the current table as it was.
                ObservableCollection<DataGrid1Row> rows = new ObservableCollection<DataGrid1Row>();

                try
                {
                    using (StreamReader reader = new StreamReader(openFileDialog.FileName))
                    {
                        // The first line is dropped whatever it contains.
                        reader.ReadLine(); // ヘッダー行をスキップ

                        string? line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            var parts = ParseCsvLine(line);

                            // Missing trailing fields become empty strings, and any field after
                            // the third is ignored.
                            var newRow = new DataGrid1Row
                            {
                                Filepath = parts.Length > 0 ? parts[0] : "",
                                Former = parts.Length > 1 ? parts[1] : "",
                                Output = parts.Length > 2 ? parts[2] : ""
                            };

                            rows.Add(newRow);

                            // Lines after the first MaxRows data lines are never read.
                            if (rows.Count >= MaxRows)
                            {
                                break; // 最大行数を超えないように制限
                            }
                        }
                    }

                    // 足りない行を空行で補う
                    while (rows.Count < MaxRows)
                    {
                        rows.Add(new DataGrid1Row());
                    }

                    DataGrid1Rows.Clear();
                    foreach (var r in rows)
                    {
                        DataGrid1Rows.Add(r);
                    }

                    MessageBox.Show("CSVファイルをインポートしました。", "完了", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                catch (Exception ex)
                {
                    MessageBox.Show("インポート中にエラーが発生しました：" + ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }

        }

        // 改良版CSVパーサー（ダブルクォーテーション対応）
        internal static string[] ParseCsvLine(string line)
        {
            // Splits on commas that are outside quotes. A quote switches quoted mode and is not
            // kept; inside quotes, a doubled quote gives one quote and commas are kept as text.
            // For example, "a""b",c, gives a"b, c and an empty third field. An empty line gives a
            // single empty field.
            var values = new System.Collections.Generic.List<string>();
            bool inQuotes = false;
            string current = "";

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (inQuotes)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        // エスケープされたクォート
                        current += '"';
                        i++; // スキップ
                    }
                    else if (c == '"')
                    {
                        inQuotes = false;
                    }
                    else
                    {
                        current += c;
                    }
                }
                else
                {
                    if (c == '"')
                    {
                        inQuotes = true;
                    }
                    else if (c == ',')
                    {
                        values.Add(current);
                        current = "";
                    }
                    else
                    {
                        current += c;
                    }
                }
            }

            values.Add(current); // 最後の値を追加
            return values.ToArray();
        }


        // allclearボタンが押されたときの処理
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ResetTable();
        }

        // 編集禁止
        private void DataGrid1_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Every edit is cancelled, so values change only through the click dialogs, import or
            // reset.
            e.Cancel = true;
        }

        // 行生成時にチェック
        private void DataGrid1_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // When the last row is generated, AddRowIfNeeded adds a row only if that row is also
            // the selected one.
            if (e.Row.GetIndex() == DataGrid1.Items.Count - 1)
            {
                AddRowIfNeeded();
            }
        }

        // エンターキーまたはタブキーが押された時に行追加
        private void DataGrid1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter or Tab on the selected last row grows the table by one.
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Tab)
            {
                AddRowIfNeeded();
            }
        }

        // 分割関数
        public static string[] ConvertTo2DArray(string data)
        {
            // Decodes the ">value<" format written by ConvertTo1DString into MaxRows slots.
            // Characters after a '>' are appended to the current slot. Each '<' trims the slot to
            // the characters counted since that '>', turning a null slot into "", and then moves
            // to the next slot. For example, ">a<><>b<" gives "a", "", "b", followed by nulls.
            string[] result = new string[MaxRows];

            bool data1_Startprocessing = false;

            int now_page = 0;

            int num_of_characters = 0;

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == '<')
                {
                    data1_Startprocessing = false;
                    result[now_page] = (result[now_page] ?? "").Substring(0, num_of_characters);
                    num_of_characters = 0;
                    now_page++;
                }
                if (data1_Startprocessing)
                {
                    result[now_page] = result[now_page] + data[i];
                    //'< > 以外の必要な文字 
                    num_of_characters++;
                }
                if (data[i] == '>')
                {
                    data1_Startprocessing = true;
                }
            }

            return result;
        }

        // 結合関数
        public static string ConvertTo1DString(string[] array)
        {
            // Joins the entries in order as ">value<" pieces and skips null entries entirely, so
            // ["a", "", null] becomes ">a<><". Empty strings are kept, which is what holds each
            // later value at its row index.
            string result = "";

            for (int i = 0; i < array.Length; i++)
            {
                // 要素がnullでない場合に追加
                if (array[i] != null)
                {
                    result += ">";
                    for (int j = 0; j < array[i].Length; j++)
                    {
                        result = result + array[i][j];
                    }
                    result += "<";
                }
            }

            return result;
        }
    }
}

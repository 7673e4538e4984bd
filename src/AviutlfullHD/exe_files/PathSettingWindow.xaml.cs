/*
 * Edits a table of up to MaxRows pairs of folder paths, one Former and one Output per row, and
 * keeps the table in application settings between sessions. On load, ConvertTo2DArray splits the
 * two settings strings, and their values are copied row by row into DataGrid1Rows, the collection
 * the grid shows. On closing, every row is packed back with ConvertTo1DString and the settings are
 * saved. Cells cannot be typed into: clicking a cell opens a folder browser, and the chosen path
 * replaces that cell's value. The table can also be reset, exported to CSV, or replaced from an
 * imported CSV. AddRow and the import loop both hold the row count to MaxRows.
 */
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MessageBox = System.Windows.MessageBox;

namespace AviutlfullHD.exe_files
{
    public partial class PathSettingWindow : Window
    {
        /// <summary>
        /// Sets the table size. It is also the length of the arrays that the settings strings are
        /// converted to and from.
        /// </summary>
        private const int MaxRows = 1024;

        /// <summary>
        /// The grid's item source. Each Former and Output cell is bound to one entry here.
        /// </summary>
        public ObservableCollection<DataGrid1Row> DataGrid1Rows { get; set; }

        public PathSettingWindow()
        {
            // InitializeComponent must run first, because AdjustColumnWidth indexes Columns[0] and
            // Columns[1], which must already exist at this point.
            InitializeComponent();
            DataGrid1Rows = new ObservableCollection<DataGrid1Row>();
            DataGrid1.ItemsSource = DataGrid1Rows;
            this.DataGrid1.AutoGeneratingColumn += DataGrid1_AutoGeneratingColumn;
            AdjustColumnWidth();
            CheckScrollBar();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // On a first run the settings strings may be empty, so every array entry is null and
            // the rows start blank.
            string[] formerfiledata = ConvertTo2DArray(AviutlfullHD.Properties.Settings.Default.formerfilepath);
            string[] outputfiledata = ConvertTo2DArray(AviutlfullHD.Properties.Settings.Default.outputfilepath);
            // AddRow refuses to add once MaxRows rows exist, so the grid ends with exactly MaxRows
            // rows. Row i always exists before the loop body touches it.
            this.AddRow();
            for (int i = 0; i < MaxRows; i++)
            {
                DataGrid1Rows[i].Former = formerfiledata[i];
                AddRow();
            }
            // Outputs are filled in a second pass, after the first loop has created every row.
            for (int i = 0; i < MaxRows; i++)
            {
                DataGrid1Rows[i].Output = outputfiledata[i];
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            string[] formerfiledata = new string[MaxRows];
            string[] outputfiledata = new string[MaxRows];
            // Row count never exceeds MaxRows here, because AddRow and the import loop both cap
            // it, so the fixed-size arrays cannot overflow.
            // A cell never picked is saved as an empty entry, so every value keeps its row.
            for (int i = 0; i < DataGrid1Rows.Count; i++)
            {
                // Rows the user never filled are saved as empty strings rather than null.
                // ConvertTo1DString drops null entries, so empty strings keep each saved value at
                // its own index.
                formerfiledata[i] = DataGrid1Rows[i].Former ?? "";
            }
            for (int i = 0; i < DataGrid1Rows.Count; i++)
            {
                outputfiledata[i] = DataGrid1Rows[i].Output ?? "";
            }
            AviutlfullHD.Properties.Settings.Default.formerfilepath = ConvertTo1DString(formerfiledata);
            AviutlfullHD.Properties.Settings.Default.outputfilepath = ConvertTo1DString(outputfiledata);
            AviutlfullHD.Properties.Settings.Default.Save();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }
        private void DataGrid1_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Star sizing splits the spare width evenly across generated columns.
            e.Column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustColumnWidth();
            CheckScrollBar();
        }

        private void AdjustColumnWidth()
        {
            // Resets both columns to equal star widths so they share the window width after a
            // resize.
            DataGrid1.Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            DataGrid1.Columns[1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
        }

        private void CheckScrollBar()
        {
            // The bar is forced visible only when the item count is above MaxRows. Otherwise WPF
            // shows it only when the rows overflow the view.
            if (DataGrid1.Items.Count > MaxRows)
            {
                DataGrid1.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            }
            else
            {
                DataGrid1.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }


        private void DataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = null;
            // The click target is usually a text block or border inside a cell. The loop walks up
            // the visual tree until it reaches the enclosing DataGridCell, or null for clicks on
            // headers or empty space.
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while (dep != null && !(dep is DataGridCell))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep != null && dep is DataGridCell)
            {
                cell = dep as DataGridCell;
            }

            if (cell != null)
            {
                var rowData = (DataGrid1Row)cell.DataContext;
                // The dialog opens for any cell click. A cancelled dialog returns null, and the
                // row is left unchanged.
                string selectedFolderPath = BrowseFolder();

                if (!string.IsNullOrEmpty(selectedFolderPath))
                {
                    // The column is chosen by its display position, so position 0 sets Former and
                    // position 1 sets Output.
                    if (cell.Column.DisplayIndex == 0)
                    {
                        rowData.Former = selectedFolderPath;
                    }
                    else if (cell.Column.DisplayIndex == 1)
                    {
                        rowData.Output = selectedFolderPath;
                    }
                }
            }
        }

        private string BrowseFolder()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dialog.SelectedPath;
            }
            // A null result tells the caller that no folder was chosen.
            return null;
        }

        private void AddRow()
        {
            // Adding is skipped silently at the cap, so callers can call this in loops without
            // checking the count themselves.
            if (DataGrid1.Items.Count < MaxRows)
            {
                DataGrid1Rows.Add(new DataGrid1Row());
                CheckScrollBar();  // 行追加後にスクロールバーを確認する
            }
        }

        private void AddRowIfNeeded()
        {
            // Grows the table only when the selected row is the last one.
            if (DataGrid1.SelectedIndex == DataGrid1.Items.Count - 1)
            {
                AddRow();
            }
        }

        private void ResetTable()
        {
            var result = System.Windows.MessageBox.Show("表をリセットしますか？", "確認", System.Windows.MessageBoxButton.YesNo);

            if (result == System.Windows.MessageBoxResult.Yes)
            {
                // After confirmation, the table is rebuilt as MaxRows empty rows, the same shape
                // Window_Loaded produces.
                DataGrid1Rows.Clear();

                for (int i = 0; i < MaxRows; i++)
                {
                    AddRow();
                }
            }
        }

        private void table_export_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "CSVファイル (*.csv)|*.csv|すべてのファイル (*.*)|*.*";
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // Overwrites any existing file. Encoding.UTF8 makes the writer emit a byte
                    // order mark.
                    using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName, false, Encoding.UTF8))
                    {
                        // ヘッダ行を書き込む
                        writer.WriteLine("Former,Output");

                        foreach (var row in DataGrid1Rows)
                        {
                            // Each field is always quoted, and embedded quotes are doubled. For
                            // example, a"b is written as "a""b". Null values become empty quoted
                            // fields.
                            var former = row.Former?.Replace("\"", "\"\"") ?? "";
                            var output = row.Output?.Replace("\"", "\"\"") ?? "";
                            writer.WriteLine($"\"{former}\",\"{output}\"");
                        }
                    }
                    MessageBox.Show("CSVファイルをエクスポートしました。", "完了", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("エクスポート中にエラーが発生しました：" + ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void table_import_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "CSVファイル (*.csv)|*.csv",
                Title = "CSVファイルを開く"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // File.ReadAllLines strips a leading UTF-8 byte order mark, so a file from
                    // this window's own export still matches the header check.
                    string[] lines = File.ReadAllLines(openFileDialog.FileName);

                    // 現在の表データをクリア
                    DataGrid1Rows.Clear();

                    // ヘッダがあるかどうかをチェック
                    bool hasHeader = false;
                    if (lines.Length > 0)
                    {
                        // The header test splits on plain commas, so it only matches a header
                        // whose names are unquoted.
                        var firstLineValues = lines[0].Split(',');
                        // A header is recognised as the three columns Filepath, Former, Output, or
                        // as this window's own export header Former, Output. Any other first line
                        // is treated as data.
                        if (firstLineValues.Length >= 3 &&
                            firstLineValues[0].Trim() == "Filepath" &&
                            firstLineValues[1].Trim() == "Former" &&
                            firstLineValues[2].Trim() == "Output")
                        {
                            hasHeader = true;
                            lines = lines.Skip(1).ToArray(); // ヘッダ行をスキップ
                        }
                        else if (firstLineValues.Length >= 2 &&
                            firstLineValues[0].Trim() == "Former" &&
                            firstLineValues[1].Trim() == "Output")
                        {
                            lines = lines.Skip(1).ToArray(); // ヘッダ行をスキップ
                        }
                    }

                    // 各行を処理してDataGridに追加
                    foreach (var line in lines)
                    {
                        // In the three-column format the first field is read but not stored. Lines
                        // with too few fields are skipped and add no row.
                        var fields = BatSettingWindow.ParseCsvLine(line);
                        if (hasHeader)
                        {
                            if (fields.Length >= 3)  // ヘッダーありの場合はFilepath, Former, Outputが必要
                            {
                                DataGrid1Rows.Add(new DataGrid1Row
                                {
                                    Former = fields[1].Trim(),
                                    Output = fields[2].Trim(),
                                });
                            }
                        }
                        else
                        {
                            if (fields.Length >= 2)  // ヘッダーなしの場合はFormerとOutputが必要
                            {
                                DataGrid1Rows.Add(new DataGrid1Row
                                {
                                    Former = fields[0].Trim(),
                                    Output = fields[1].Trim(),
                                });
                            }
                        }

                        // The check runs after each add, so at most MaxRows data lines are
                        // imported and the rest of the file is ignored.
                        if (DataGrid1Rows.Count >= MaxRows)
                        {
                            break; // 最大行数を超えないように制限
                        }
                    }

                    // 表が足りない場合に空行を追加
                    while (DataGrid1Rows.Count < MaxRows)
                    {
                        AddRow();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("読み込み中にエラーが発生しました: " + ex.Message);
                }
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ResetTable();
        }

        private void DataGrid1_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // 編集を許可しない（読み取り専用にする）
            e.Cancel = true;
        }

        private void DataGrid1_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Runs when the last row's container is generated. A row is appended only if that last
            // row is also selected.
            if (e.Row.GetIndex() == DataGrid1.Items.Count - 1)
            {
                AddRowIfNeeded();
            }
        }

        private void DataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Down or Enter on the selected last row adds a row beneath it, up to MaxRows.
            if (e.Key == Key.Down || e.Key == Key.Enter)
            {
                AddRowIfNeeded();
            }
        }

        /// <summary>
        /// A row's view model. The change check means PropertyChanged fires only when a value
        /// really changes, so bound cells refresh after a folder is picked or a row is imported.
        /// </summary>
        public class DataGrid1Row : INotifyPropertyChanged
        {
            private string _former;
            public string Former
            {
                get { return _former; }
                set
                {
                    if (_former != value)
                    {
                        _former = value;
                        OnPropertyChanged(nameof(Former));
                    }
                }
            }

            private string _output;
            public string Output
            {
                get { return _output; }
                set
                {
                    if (_output != value)
                    {
                        _output = value;
                        OnPropertyChanged(nameof(Output));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Reads a string in the form &gt;value&lt;&gt;value&lt;…, where each value sits between
        /// '&gt;' and '&lt;'. Text between '&lt;' and the next '&gt;' is ignored, and a '&lt;'
        /// always ends the current value, with no escaping. For example, "&gt;C:\a&lt;&gt;&lt;"
        /// gives "C:\a" at index 0, "" at index 1, and null for every later index. The input must
        /// hold no more than MaxRows values.
        /// </summary>
        public static string[] ConvertTo2DArray(string data)
        {
            string[] array = new string[MaxRows];
            bool started = false;
            int subscript = 0;
            int arrayindex = 0;

            for (int i = 0; i < data.Length; i++)
            {
                // '<' 検出時
                if (data[i] == '<')
                {
                    started = false;
                    // Truncates the entry to the characters counted since the last '>'. The ?? ""
                    // turns a value with no characters into "" instead of leaving it null.
                    array[subscript] = (array[subscript] ?? "").Substring(0, arrayindex);
                    arrayindex = 0;  // 配列のインデックスをリセット
                    subscript++;  // 次の行へ
                }

                // フラグがtrueのとき文字を追加
                if (started)
                {
                    // The '>' check comes after this append, so the opening '>' itself is never
                    // copied. A later '>' inside a value is copied as an ordinary character.
                    array[subscript] += data[i];
                    arrayindex++;  // 配列のインデックスを1増やす
                }

                // '>' 検出時
                if (data[i] == '>')
                {
                    started = true;
                }
            }

            return array;
        }

        /// <summary>
        /// Writes each non-null entry as &gt; followed by the value and then &lt;, which is the
        /// form ConvertTo2DArray reads. For example, { "C:\a", "", null } gives
        /// "&gt;C:\a&lt;&gt;&lt;". Null entries leave no trace, so any later values shift to lower
        /// indices when read back.
        /// </summary>
        public static string ConvertTo1DString(string[] array)
        {
            string data = "";

            for (int y = 0; y < array.Length; y++)
            {
                if (array[y] != null)
                {
                    data += ">";

                    for (int i = 0; i < array[y].Length; i++)
                    {
                        data += array[y][i];
                    }

                    data += "<";
                }
            }

            return data;
        }
    }
}

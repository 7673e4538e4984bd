namespace stringToArray
{
    /// <summary>
    /// This class is used to convert a string to a 2D array and vice versa.
    /// A string is structured as follows:
    /// ">example<another example>another,example<".
    /// This class converts files from this format to a 2D array like this:
    /// ["example", "another,example"]
    /// </summary>
    internal class stringToArray
    {
        /// <summary>
        /// Always returns ten slots, and unused slots stay null. An eleventh '&lt;' throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string[] ConvertTo2DArray(string data)
        {
            string[] _result = new string[10];
            bool _started = false;
            int _cindex = 0;
            int _sindex = 0;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == '<')
                {
                    _started = false;
                    // Empty entries such as "><" or a bare "<" are stored as "", not null.
                    _result[_cindex] = (_result[_cindex] ?? "").Substring(0, _sindex);
                    _sindex = 0;
                    _cindex++;
                }

                if (_started)
                {
                    _result[_cindex] += data[i];
                    _sindex++;
                }

                // Checked after appending, so the opening '>' is not stored, but a later '>'
                // inside an entry is.
                if (data[i] == '>')
                {
                    _started = true;
                }
            }

            return _result;
        }

        public static string ConvertTo1DString(string[] array)
        {
            string result = "";
            for (int i = 0; i < array.Length; i++)
            {
                // Null slots are skipped, so later entries move to lower indices when read back.
                if (array[i] != null)
                {
                    result += ">";
                    for (int j = 0; j < array[i].Length; j++)
                    {
                        result += array[i][j];
                    }

                    result += "<";
                }
            }

            return result;
        }
    }
}

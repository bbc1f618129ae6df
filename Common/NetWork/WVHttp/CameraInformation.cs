// Common: a small working replacement for the maker's shared library, written from the program's calls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// Camera information read from the reply lines of info.cgi ("key:=value" or "key==value").
    /// </summary>
    public class CameraInformation
    {
        /// <summary>
        /// Who set a value last.
        /// </summary>
        public enum CameraOperator
        {
            /// <summary>The camera's own value (line "key:=value").</summary>
            Camera,

            /// <summary>The value last set by the administrator (line "key==value").</summary>
            ADMIN,
        }

        /// <summary>
        /// Reply lines split into key, value and operator, in reply order.
        /// </summary>
        private List<Tuple<string, string, CameraOperator>> items = new List<Tuple<string, string, CameraOperator>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraInformation"/> class from reply lines.
        /// Lines without ":=" or "==" are ignored.
        /// </summary>
        /// <param name="lines">Reply lines.</param>
        public CameraInformation(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                string key;
                string value;
                CameraOperator cameraOperator;
                if (CameraInformation.TryParseLine(line, out key, out value, out cameraOperator))
                {
                    this.items.Add(Tuple.Create(key, value, cameraOperator));
                }
            }
        }

        /// <summary>
        /// Gets, for each name, the value of the last line with that key converted to the given type.
        /// </summary>
        /// <param name="names">Keys, e.g. "c.1.zoom".</param>
        /// <param name="types">Type wanted for each key: <see cref="string"/>, <see cref="int"/> or int[] (comma list).</param>
        /// <param name="operators">Operator of each value; <see cref="CameraOperator.Camera"/> when the value is null.</param>
        /// <returns>One entry per name; null when the key is absent or its value does not convert.</returns>
        public object[] GetLastCameraInformationArray(string[] names, Type[] types, out CameraOperator[] operators)
        {
            object[] values = new object[names.Length];
            operators = new CameraOperator[names.Length];

            for (int i = 0; i < names.Length; i++)
            {
                operators[i] = CameraOperator.Camera;
                Tuple<string, string, CameraOperator> item = this.items.FindLast(x => x.Item1 == names[i]);
                if (item != null)
                {
                    values[i] = CameraInformation.ConvertValue(item.Item2, types[i]);
                    if (values[i] != null)
                    {
                        operators[i] = item.Item3;
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Splits a reply line at its first ":=" or "==".
        /// </summary>
        /// <param name="line">Reply line.</param>
        /// <param name="key">Key before the separator.</param>
        /// <param name="value">Value after the separator.</param>
        /// <param name="cameraOperator">Camera for ":=", ADMIN for "==".</param>
        /// <returns>true when the line has a separator and a non-empty key.</returns>
        internal static bool TryParseLine(string line, out string key, out string value, out CameraOperator cameraOperator)
        {
            key = null;
            value = null;
            cameraOperator = CameraOperator.Camera;

            int cameraIndex = (line == null) ? -1 : line.IndexOf(":=", StringComparison.Ordinal);
            int adminIndex = (line == null) ? -1 : line.IndexOf("==", StringComparison.Ordinal);
            int index = (cameraIndex < 0 || (adminIndex >= 0 && adminIndex < cameraIndex)) ? adminIndex : cameraIndex;
            if (index <= 0)
            {
                return false;
            }

            key = line.Substring(0, index);
            value = line.Substring(index + 2);
            cameraOperator = (index == adminIndex) ? CameraOperator.ADMIN : CameraOperator.Camera;
            return true;
        }

        /// <summary>
        /// Converts a reply value to the wanted type.
        /// </summary>
        /// <param name="value">Value text.</param>
        /// <param name="type">Wanted type.</param>
        /// <returns>The converted value; null when it does not convert.</returns>
        private static object ConvertValue(string value, Type type)
        {
            int number;
            if (type == typeof(string))
            {
                return value;
            }
            else if (type == typeof(int))
            {
                return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? (object)number : null;
            }
            else if (type == typeof(int[]))
            {
                string[] texts = value.Split(',');
                int[] numbers = new int[texts.Length];
                for (int i = 0; i < texts.Length; i++)
                {
                    if (!int.TryParse(texts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out numbers[i]))
                    {
                        return null;
                    }
                }

                return numbers;
            }

            return null;
        }
    }
}

using System;
using System.Drawing;
using System.Globalization;
using CyneRex.Communication.Properties;
using NLog;

namespace CyneRex.CommandCenter
{
    /// <summary>
    /// Ответ инстанса в значение метода; ответ "ERROR:..." , таймаут или его отсутствие ставят флаг ошибки
    /// </summary>
    public static class ZPConverter
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        public const string ErrorPrefix = "ERROR:";

        public static string ConvertToString(string answer, Transfer transfer, bool timeoutExceeded, out bool errorFlag)
        {
            errorFlag = timeoutExceeded || answer == null || answer.StartsWith(ErrorPrefix, StringComparison.Ordinal);
            if (errorFlag)
            {
                _log.Warn(string.Format(CyneRex_CommunicationStringResources.ошибка_обращения_к_instance0,
                    $" {transfer.Address}: {(timeoutExceeded ? "timeout" : answer ?? transfer.LastError)}"));
                return string.Empty;
            }
            return answer;
        }

        public static bool ConvertToBoolean(string answer, Transfer transfer, bool timeoutExceeded, out bool errorFlag)
        {
            string value = ConvertToString(answer, transfer, timeoutExceeded, out errorFlag);
            bool result = false;
            errorFlag = errorFlag || !bool.TryParse(value, out result);
            return result;
        }

        public static int ConvertToInt(string answer, Transfer transfer, bool timeoutExceeded, out bool errorFlag)
        {
            string value = ConvertToString(answer, transfer, timeoutExceeded, out errorFlag);
            int result = 0;
            errorFlag = errorFlag || !int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return result;
        }

        /// <summary>
        /// "x,y"
        /// </summary>
        public static Point ConvertToPoint(string answer, Transfer transfer, bool timeoutExceeded, out bool errorFlag)
        {
            string[] parts = ConvertToString(answer, transfer, timeoutExceeded, out errorFlag).Split(',');
            if (!errorFlag && parts.Length == 2
                && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int x)
                && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int y))
            {
                return new Point(x, y);
            }
            errorFlag = true;
            return Point.Empty;
        }

        /// <summary>
        /// Base64
        /// </summary>
        public static byte[] ConvertToByteArray(string answer, Transfer transfer, bool timeoutExceeded, out bool errorFlag)
        {
            string value = ConvertToString(answer, transfer, timeoutExceeded, out errorFlag);
            try
            {
                return errorFlag ? null : Convert.FromBase64String(value);
            }
            catch (FormatException)
            {
                errorFlag = true;
                return null;
            }
        }
    }
}

/*
 * Turns the byte stream from a GPS receiver's serial connection into NMEA sentence events and one
 * continuously updated position record. Received bytes go through the line parser, each line is
 * decoded as ASCII and raised raw, then lines that pass checksum, '$' and sentence-code checks are
 * dispatched by type. GPRMC sentences are read field by field, in their fixed order, into the
 * shared _position object. ValidChanged fires only when the fix state flips, and GPRMCReceived
 * fires for every GPRMC sentence. Serial errors and parse exceptions are reported through the
 * Error event, and Dispose releases the serial connection.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MelbeMex.Sys.GPS
{
    public class GPSModel : IDisposable, IGPSRaw, IGPSProcessed
    {
        const int BUFFER_SIZE = 1024;

        private MelbeMex.Sys.IO.Serial.ISerialIO _serialIO;


        public event ErrorCallbackDelegate Error;
        /// <summary>
        /// Holds partial input between receive callbacks, so a sentence split across two reads
        /// still comes out as one line.
        /// </summary>
        private MelbeMex.Sys.IO.DataLineParser _lineParser;

        /// <summary>
        /// Returns the same instance every time; parsing updates its fields in place and never
        /// replaces it, so callers see later changes through a reference they already hold.
        /// </summary>
        public GPRMCPosition Position
        {
            get
            {
                return _position;
            }
        }

        private byte[] _buffer = new byte[BUFFER_SIZE];
        private GPRMCPosition _position = new GPRMCPosition();
        private bool _ignoreChecksum = false;
        /// <summary>
        /// Three-letter sentence codes accepted by IsValidNMEACommand; a sentence whose code is not
        /// listed is raised only through RawValue.
        /// </summary>
        private List<string> _validNMEA = PrepareNMEAStrings();

        /// <summary>
        /// Constructor that is passed the serial connection of the GPS receiver
        /// </summary>
        public GPSModel(MelbeMex.Sys.IO.Serial.ISerialIO serialIO)
        {
            // Each delimited chunk that Parse returns is handled as one NMEA line.
            _lineParser = new IO.DataLineParser(new byte[] { 13, 10 });
            // The model takes ownership of this connection: Dispose disposes it.
            _serialIO = serialIO;

            // set the error handler and the rx handler
            _serialIO.ErrorHandler = new MelbeMex.Sys.IO.Serial.SerialIOErrorHandler(
                serialIO_ErrorHandler);

            // From here on every received chunk enters through serialIO_rxHandler.
            _serialIO.RxHandler = new MelbeMex.Sys.IO.Serial.SerialIORxHandler(
                serialIO_rxHandler);
        }

        private void serialIO_ErrorHandler(
           MelbeMex.Sys.IO.Serial.ISerialIO sender,
           Exception ex)
        {
            OnError("SerialIOError", ex);
        }

        private void serialIO_rxHandler(
            MelbeMex.Sys.IO.Serial.ISerialIO sender,
            byte[] data)
        {
            // Any exception from parsing a sentence, including a double.Parse failure in
            // OnDoubleChanged, lands in the catch below; the remaining lines of this chunk are
            // then skipped.
            try
            {
                // Add new data to existing data and produce a result
                List<byte[]> results = _lineParser.Parse(data);

                foreach (byte[] r in results)
                {
                    // ASCII decoding maps any byte above 127 to '?', which later makes the
                    // checksum fail.
                    string outputText = Encoding.ASCII.GetString(r, 0, r.Length);

                    if (outputText != null && outputText.Length > 0)
                    {
                        OnReceivedString(outputText);
                    }
                }
            }
            catch (Exception ex)
            {
                OnError("GPSReadCallback", ex);
            }
        }

        private void OnReceivedString(string dataText)
        {
            // RawValue sees every non-empty line, including ones later rejected by checksum or
            // code.
            if (RawValue != null)
            {
                RawValue(this, dataText);
            }

            if (IsValidNMEACommand(dataText))
            {
                OnNMEAStringReceived(dataText);
            }
        }

        private void OnNMEAStringReceived(string dataText)
        {
            if (NMEARawValue != null)
            {
                NMEARawValue(this, dataText);
            }

            // IsValidNMEACommand has already confirmed a leading '$' and at least six characters,
            // so this reads the talker plus the sentence code, e.g. "GPRMC" from "$GPRMC,...".
            // Only GP-prefixed ZDA, GGA and RMC get extra handling.
            switch (dataText.Substring(1, 5))
            {
                case "GPZDA":
                    OnGPZDAReceived(dataText);
                    break;
                case "GPGGA":
                    OnGPGGAReceived(dataText);
                    break;
                case "GPRMC":
                    OnGPRMCReceived(dataText);
                    break;
                default:
                    break;
            }
        }

        private void OnGPZDAReceived(string dataText)
        {
            if (GPZDARawValue != null)
                GPZDARawValue(this, dataText);
        }

        private void OnGPGGAReceived(string dataText)
        {
            // Field 7 is the satellite count, e.g. "$GPGGA,123519,4807.038,N,01131.000,E,1,08,..."
            // gives 8; field 0 is "$GPGGA" itself.
            string[] commaSplits = dataText.Split(new char[] { ',' });
            if (commaSplits.Length > 7 && _position != null)
            {
                // Some devices send invalid satellite counts,
                // just ignore values that cannot be read
                try
                {
                    _position._satelliteCount = Convert.ToUInt32(commaSplits[7]);
                }
                catch
                {
                    // Dont worry much here, just dont store the value
                }

            }
            if (GPGGARawValue != null)
                GPGGARawValue(this, dataText);
        }


        private string GetNextCommaValue(ref string nmeaData)
        {
            return GetNextSplitValue(ref nmeaData, ',');
        }

        /// <summary>
        /// Splits off the text before the first splitChar and leaves the rest in nmeaData, e.g.
        /// "a,b,c" returns "a" and leaves "b,c". With no separator it returns everything and leaves
        /// an empty string, so later calls return empty strings that the field handlers treat as
        /// "no value".
        /// </summary>
        private string GetNextSplitValue(ref string nmeaData, char splitChar)
        {
            string result = null;
            int commaPos = nmeaData.IndexOf(splitChar);
            if (commaPos >= 0)
            {
                result = nmeaData.Substring(0, commaPos);
                nmeaData = nmeaData.Substring(commaPos + 1, nmeaData.Length - commaPos - 1);
            }
            else
            {
                result = nmeaData;
                nmeaData = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Helper method used to get a number of values from the end of a string.
        /// Eg GetLastBytesAsInteger(ref "123456", 2) will be 56, and the text is set to "1234"
        /// Eg GetLastBytesAsInteger(ref "1234", 2) will be 34, and the text is set to "12"
        /// Eg GetLastBytesAsInteger(ref "1",2) will be 1, and the text is set to ""
        /// </summary>
        /// <param name="text"></param>
        /// <param name="maxByteCount"></param>
        /// <returns></returns>
        private int GetLastBytesAsInteger(ref string text, int maxByteCount)
        {
            int result = 0;
            // An empty text reaches int.Parse("") here and throws FormatException; callers catch
            // it or let it propagate.
            if (text.Length < maxByteCount)
            {
                result = int.Parse(text);
                text = string.Empty;
            }
            else
            {
                result = int.Parse(text.Substring(text.Length - maxByteCount, maxByteCount));
                text = text.Substring(0, text.Length - maxByteCount);
            }
            return result;
        }

        /// <summary>
        /// Reads an hhmmss[.fff] UTC time into _position; a malformed value throws inside the try
        /// and leaves the stored time untouched. It reports true after every successful parse, even
        /// if the time is the same as before.
        /// </summary>
        private bool OnUTCTimeChanged(string utcValue)
        {
            bool hasChanged = false;
            if (utcValue != null && utcValue.Length > 0)
            {
                try
                {
                    string primaryValue = GetNextSplitValue(ref utcValue, '.');
                    int millisecondValue = 0;

                    // deal with the millisecond component, there may not be one though
                    if (utcValue.Length > 0)
                    {
                        // The fraction is scaled by its digit count, so ".5" and ".50" give 500.
                        millisecondValue = (int)(Convert.ToInt32(utcValue) * 1000 / System.Math.Pow(10, utcValue.Length));
                    }

                    // Read from the right so a short value still works, e.g. "123519" gives
                    // seconds 19, minutes 35, hours 12; with ".50" the milliseconds are 500.
                    int secondValue = GetLastBytesAsInteger(ref primaryValue, 2);
                    int minuteValue = GetLastBytesAsInteger(ref primaryValue, 2);
                    int hourValue = GetLastBytesAsInteger(ref primaryValue, 2);

                    _position._millisecond = millisecondValue;
                    _position._second = secondValue;
                    _position._minute = minuteValue;
                    _position._hour = hourValue;

                    hasChanged = true;
                }
                catch
                {
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// Raises ValidChanged only on the transition into "no fix", not for every invalid
        /// sentence.
        /// </summary>
        private void OnGPRMCInvalid(string dataText)
        {
            if (_position._fix != 0)
            {
                _position._fix = 0;

                if (ValidChanged != null)
                    ValidChanged(this, _position);
            }
        }

        /// <summary>
        /// The &lt;= 0 test also treats any negative fix value as "no fix", so the first valid
        /// sentence always raises ValidChanged.
        /// </summary>
        private void OnGPRMCValid(string dataText)
        {
            if (_position._fix <= 0)
            {
                _position._fix = 1;

                if (ValidChanged != null)
                    ValidChanged(this, _position);
            }
        }

        /// <summary>
        /// Parses an NMEA ddmm.mmmm or dddmm.mmmm coordinate into the axis. The minute fraction
        /// times 60 is stored as seconds, and the decimal total is always written as positive.
        /// OnCoordinateDirectionChanged, called next, applies the sign. Parse errors are swallowed
        /// and report no change.
        /// </summary>
        private bool OnCoordinateChanged(string coordinateValue, GPSAxis axis)
        {
            bool hasChanged = false;
            if (coordinateValue != null && coordinateValue.Length > 0)
            {
                try
                {
                    string primaryValue = GetNextSplitValue(ref coordinateValue, '.');
                    double decimalMinuteValue = 0;

                    if (coordinateValue != null && coordinateValue.Length > 0)
                    {
                        // we need to multiply this decimal fraction by 60 to get decimal minutes
                        decimalMinuteValue =
                            Convert.ToInt32(coordinateValue) * 60 / System.Math.Pow(10, coordinateValue.Length);
                    }

                    int minuteValue = GetLastBytesAsInteger(ref primaryValue, 2);
                    // Continuing "4807": minutes 07, leaving "48", which is shorter than 3 digits
                    // and so parses whole as 48 degrees; "01131" gives 31 minutes and 11 degrees.
                    int degreeValue = GetLastBytesAsInteger(ref primaryValue, 3);

                    if (axis._degrees != degreeValue ||
                        axis._minutes != minuteValue ||
                        axis._seconds != decimalMinuteValue)
                    {
                        axis._degrees = degreeValue;
                        axis._minutes = minuteValue;
                        axis._seconds = decimalMinuteValue;

                        // For 48°07'2.28" this is 48 + 7/60 + 2.28/3600 ≈ 48.1173 decimal degrees.
                        axis._degreesAndDecimalMinutes = degreeValue + minuteValue / 60.0 +
                            decimalMinuteValue / 3600.0;

                        hasChanged = true;
                    }
                }
                catch
                {
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// Sets the direction and the sign of the decimal value: positive for N and E, negative for
        /// S and W. The sign test matters as well as the direction test, because
        /// OnCoordinateChanged rewrites the value as positive. A new southern latitude must be
        /// negated again even though the direction is still South. Unrecognised letters change
        /// nothing.
        /// </summary>
        private bool OnCoordinateDirectionChanged(string coordinateValue, GPSAxis axis)
        {
            bool hasChanged = false;
            if (coordinateValue != null && coordinateValue.Length > 0)
            {
                try
                {
                    switch (coordinateValue)
                    {
                        case "N":
                            if ((axis.Direction != GPSAxis.CardinalPoint.North ||
                                axis._degreesAndDecimalMinutes < 0))
                            {
                                axis._direction = GPSAxis.CardinalPoint.North;
                                if (axis._degreesAndDecimalMinutes < 0)
                                {
                                    axis._degreesAndDecimalMinutes = -axis._degreesAndDecimalMinutes;
                                }
                                hasChanged = true;
                            }
                            break;
                        case "S":
                            if ((axis.Direction != GPSAxis.CardinalPoint.South ||
                                axis._degreesAndDecimalMinutes > 0))
                            {
                                axis._direction = GPSAxis.CardinalPoint.South;
                                if (axis._degreesAndDecimalMinutes > 0)
                                {
                                    axis._degreesAndDecimalMinutes = -axis._degreesAndDecimalMinutes;
                                }
                                hasChanged = true;
                            }
                            break;
                        case "E":
                            if ((axis.Direction != GPSAxis.CardinalPoint.East ||
                                axis._degreesAndDecimalMinutes < 0))
                            {
                                axis._direction = GPSAxis.CardinalPoint.East;
                                if (axis._degreesAndDecimalMinutes < 0)
                                {
                                    axis._degreesAndDecimalMinutes = -axis._degreesAndDecimalMinutes;
                                }
                                hasChanged = true;
                            }
                            break;
                        case "W":
                            if ((axis.Direction != GPSAxis.CardinalPoint.West ||
                                axis._degreesAndDecimalMinutes > 0))
                            {
                                axis._direction = GPSAxis.CardinalPoint.West;
                                if (axis._degreesAndDecimalMinutes > 0)
                                {
                                    axis._degreesAndDecimalMinutes = -axis.DegreesDecimalMinutes;
                                }
                                hasChanged = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// double.Parse follows the current culture, so the NMEA '.' is swapped for the culture's
        /// decimal separator first, so that "022.4" still reads as 22.4 where the separator is a
        /// comma. This method has no try/catch, so a malformed number propagates to
        /// serialIO_rxHandler.
        /// </summary>
        private bool OnDoubleChanged(string doubleText, ref double value)
        {
            bool hasChanged = false;
            if (doubleText != null && doubleText.Length > 0)
            {
                doubleText = doubleText.Replace(".",
                    System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                double v = double.Parse(doubleText);
                if (v != value)
                {
                    value = v;
                    hasChanged = true;
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// Parses an NMEA ddmmyy date, or ddmmyyyy if longer than six characters, right to left.
        /// For example "230324" gives year 2000 + 24 = 2024, month 3, day 23. Parse errors are
        /// swallowed.
        /// </summary>
        public bool OnDateChanged(string dateText)
        {
            bool hasChanged = false;
            if (dateText != null && dateText.Length > 0)
            {
                try
                {
                    int yearValue = 0;
                    if (dateText.Length > 6)
                    {
                        yearValue = GetLastBytesAsInteger(ref dateText, 4);
                    }
                    else
                    {
                        yearValue = 2000 + GetLastBytesAsInteger(ref dateText, 2);
                    }

                    int monthValue = GetLastBytesAsInteger(ref dateText, 2);
                    int dayValue = GetLastBytesAsInteger(ref dateText, 2);

                    if (_position.Year != yearValue ||
                        _position.Month != monthValue ||
                        _position.Day != dayValue)
                    {
                        _position._year = yearValue;
                        _position._month = monthValue;
                        _position._day = dayValue;
                        hasChanged = true;
                    }
                }
                catch
                {
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// Handle the Magnetic Variation being 'E' or 'W'
        /// </summary>
        /// <param name="variationText"></param>
        /// <returns></returns>
        private bool OnMagVariationDirectionChanged(string variationText)
        {
            bool hasChanged = false;
            if (variationText != null && variationText.Length > 0)
            {
                GPSAxis.CardinalPoint dir = GPSAxis.CardinalPoint.West;

                if (string.Compare(variationText, "E", true) == 0)
                    dir = GPSAxis.CardinalPoint.East;

                if (_position._magneticVariationDirection != dir)
                {
                    _position._magneticVariationDirection = dir;
                    hasChanged = true;
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// The indicator is reset to Unknown before matching, so an empty or unrecognised value
        /// never leaves the previous sentence's mode in place.
        /// </summary>
        private void OnModeIndicatorChanged(string modeIndicator)
        {
            // default
            _position._modeIndicator = GPRMCPosition.ModeIndicatorTypes.Unknown;

            if (modeIndicator != null && modeIndicator.Length > 0)
            {
                try
                {
                    switch (modeIndicator)
                    {
                        case "A":
                            _position._modeIndicator = GPRMCPosition.ModeIndicatorTypes.Autonomous;
                            break;
                        case "D":
                            _position._modeIndicator = GPRMCPosition.ModeIndicatorTypes.Differential;
                            break;
                        case "E":
                            _position._modeIndicator = GPRMCPosition.ModeIndicatorTypes.Estimated;
                            break;
                        case "N":
                            _position._modeIndicator = GPRMCPosition.ModeIndicatorTypes.DataNotValid;
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Walks the GPRMC fields strictly in order, since each GetNextCommaValue call consumes one
        /// field from nmeaData. Fields after the status are parsed only when the status is "A";
        /// GPRMCReceived is raised whether or not the fix is valid.
        /// </summary>
        private void OnGPRMCReceived(string dataText)
        {
            if (GPRMCRawValue != null)
                GPRMCRawValue(this, dataText);

            bool positionChanged;
            bool speedHasChanged;

            // Valid two formats of NMEA (with and without checksum)
            string nmeaData = dataText;

            // remove 'GPRMC' we know its GPRMC from what we have already done
            GetNextCommaValue(ref nmeaData);

            string timeValue = GetNextCommaValue(ref nmeaData);

            string validValue = GetNextCommaValue(ref nmeaData);
            // Anything other than "A", including an empty field, is treated as having no fix, and
            // time and position are left as they were.
            if (validValue != "A")
            {
                OnGPRMCInvalid(dataText);
            }
            else
            {
                OnUTCTimeChanged(timeValue);

                // Do latitude etc
                positionChanged = OnCoordinateChanged(GetNextCommaValue(ref nmeaData),
                    _position._latitude);
                positionChanged |= OnCoordinateDirectionChanged(GetNextCommaValue(ref nmeaData),
                    _position._latitude);

                positionChanged |= OnCoordinateChanged(GetNextCommaValue(ref nmeaData),
                    _position._longitude);
                positionChanged |= OnCoordinateDirectionChanged(GetNextCommaValue(ref nmeaData),
                    _position._longitude);

                // Speed is a double
                speedHasChanged = OnDoubleChanged(GetNextCommaValue(ref nmeaData),
                    ref _position._speedAsKnots);
                if (speedHasChanged)
                {
                    // speed in Kmh in made from Knots
                    _position._speedAsKmh = _position.SpeedAsKnots * 1.852;
                }

                OnDoubleChanged(GetNextCommaValue(ref nmeaData),
                    ref _position._heading);
                OnDateChanged(GetNextCommaValue(ref nmeaData));

                // Magnetic variation is a double
                OnDoubleChanged(GetNextCommaValue(ref nmeaData),
                    ref _position._magneticVariation);

                // Figure out the magnetic variation direction
                // Typically it is blank
                int primarySplitPosition = nmeaData.IndexOf(",");
                if (primarySplitPosition < 0)
                {
                    primarySplitPosition = nmeaData.IndexOf("*");
                }
                OnMagVariationDirectionChanged(nmeaData.Substring(0,
                    primarySplitPosition));
                nmeaData = nmeaData.Substring(primarySplitPosition + 1);

                // Handle mode indicators, only A* 65 and up need to see this value
                primarySplitPosition = nmeaData.IndexOf(",");
                if (primarySplitPosition < 0)
                {
                    primarySplitPosition = nmeaData.IndexOf("*");
                }
                if (primarySplitPosition < 0)
                {
                    _position._modeIndicator = GPRMCPosition.ModeIndicatorTypes.Unknown;
                }
                else
                {
                    OnModeIndicatorChanged(nmeaData.Substring(0, primarySplitPosition));
                }

                // mark the fact that the GPS/Bluetooth unit is fixed
                OnGPRMCValid(dataText);
            }

            if (GPRMCReceived != null)
            {
                GPRMCReceived(this, _position);
            }
        }

        /// <summary>
        /// message names where the failure came from: "SerialIOError" or "GPSReadCallback".
        /// </summary>
        private void OnError(string message, Exception ex)
        {
            if (Error != null)
                Error(this, message, ex);
        }


        private static List<string> PrepareNMEAStrings()
        {
            List<string> list = new List<string>();

            //GLL, time, date, magnetic variation
            list.Add("GLL");

            //GGA, time, number of satellites used in solution
            list.Add("GGA");

            //VTG, relative to truenorth and magnetic north, speed in knots and kmh
            list.Add("VTG");

            //RMC
            list.Add("RMC");

            //GSA
            list.Add("GSA");

            //GSV
            list.Add("GSV");

            //ZDA
            list.Add("ZDA");

            //MSS
            list.Add("MSS");

            //AAM
            list.Add("AAM");

            //RMB
            list.Add("RMB");

            //BWC
            list.Add("BWC");
            return list;
        }

        /// <summary>
        /// Checks run in order: checksum, leading '$', then the three characters after the
        /// two-letter talker, e.g. "RMC" from "$GPRMC". Each check runs only if the previous one
        /// passed.
        /// </summary>
        private bool IsValidNMEACommand(string NMEAString)
        {
            bool result = true;

            if (!_ignoreChecksum)
            {
                result = ValidateCheckSum(NMEAString);
            }

            if (result)
            {
                result = NMEAString.Substring(0, 1) == "$";
            }

            if (result)
            {
                string code = NMEAString.Substring(3, 3);
                result = _validNMEA.IndexOf(code) >= 0;
            }
            return result;
        }

        /// <summary>
        /// Validate checksum is correct in NMEA string - assumes standard NMEA sentences
        /// beginning with $ sign and with checksum
        /// </summary>
        /// <param name="NMEAString"></param>
        /// <returns></returns>
        public static bool ValidateCheckSum(string NMEAString)
        {
            // Sentences without a '*' are rejected. Every exception, such as a non-hex checksum or
            // a string too short to index, also yields false.
            try
            {
                int starCharPos = NMEAString.IndexOf("*");

                if (starCharPos >= 0)
                {
                    string checkSumValue = NMEAString.Substring(starCharPos + 1,
                        NMEAString.Length - starCharPos - 1);

                    int calculatedCheckSum = CalculateNMEACheckSum(NMEAString.Substring(0, starCharPos));
                    // Convert.ToInt32 with base 16 accepts the "0x" prefix, so "6A" parses as 106.
                    int receivedCheckSum = Convert.ToInt32("0x" + checkSumValue, 16);
                    return calculatedCheckSum == receivedCheckSum;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Calculate NMEA checksum over NMEA string - assumes standard NMEA sentences
        /// beginning with $ sign and with checksum
        /// </summary>
        /// <param name="NMEAString"></param>
        /// <returns></returns>
        public static int CalculateNMEACheckSum(string NMEAString)
        {
            if (NMEAString == null)
            {
                return 0;
            }

            // XOR starts at index 1 so the leading '$' is excluded, and it stops at '*' or at the
            // end of the text. For "$AB" it gives 'A' XOR 'B' = 65 ^ 66 = 3.
            int checkSum = Convert.ToInt32(NMEAString[1]);

            for (int n = 2; n < NMEAString.Length; n++)
            {
                if (NMEAString[n] == '*')
                {
                    return checkSum;
                }

                checkSum = checkSum ^ Convert.ToInt32(NMEAString[n]);
            }

            return checkSum;
        }

        #region IGPSRaw Members

        /// <summary>
        /// Raised for each non-empty received line, before validation.
        /// </summary>
        public event GPSRawValueChanged RawValue;

        /// <summary>
        /// Raised for lines that pass IsValidNMEACommand, before dispatch by type.
        /// </summary>
        public event GPSRawValueChanged NMEARawValue;

        public event GPSRawValueChanged GPRMCRawValue;

        public event GPSRawValueChanged GPGGARawValue;

        public event GPSRawValueChanged GPZDARawValue;

        #endregion

        #region IGPSProcessed Members

        /// <summary>
        /// Raised after every GPRMC sentence with the shared _position instance.
        /// </summary>
        public event GPSValueChanged GPRMCReceived;

        /// <summary>
        /// Raised only when the fix flips between valid and invalid.
        /// </summary>
        public event GPSValueChanged ValidChanged;

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the serial connection handed to the constructor; the caller must not keep using
        /// it afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_serialIO != null)
            {
                _serialIO.Dispose();
            }
        }

        #endregion

        private static log4net.ILog _log = log4net.LogManager.GetLogger(
            typeof(GPSModel));

    }
}

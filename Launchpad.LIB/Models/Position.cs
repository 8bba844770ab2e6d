/*
 * Holds one lat-long position and elevation in three synchronised forms: decimal degrees,
 * hemisphere-prefixed degree-minute strings, and separate hemisphere, degree, minute and second
 * fields. Each setter rewrites the other two forms from the one it changed, and always recomputes
 * latitude and longitude together: decimal setters run UpdateFromDec, DM setters run UpdateFromDM
 * and DMS setters run UpdateFromDMS. The decimal values sit at the centre, so DM and DMS never
 * convert directly into each other. Elevation and DecimalPlacesDM are stored without any
 * recalculation.
 */
using System;

namespace Launchpad.LIB.Models
{
    /// <summary>
    /// A lat-long position and elevation
    /// </summary>
    public class Position
    {
        double _elevation;

        double _latitudeDec;  // latitude in decimal degrees
        double _longitudeDec; // longitude in decimal degrees

        /// <summary>
        /// DecToDM writes a hemisphere letter, then 2 latitude or 3 longitude degree digits, then
        /// minutes with DecimalPlacesDM decimals, for example "S3330.0". The prefix is that letter,
        /// not a +/- sign.
        /// </summary>
        string _latitudeDM;   // latitude and longitude in degrees and minutes, sign-prefixed
        string _longitudeDM;

        string _latitudeHem;  // N,S,E,W hemisphere
        int _latitudeDeg;     // latitude in degrees
        int _latitudeMin;     // latitude in minutes
        int _latitudeSec;     // latitude in seconds

        string _longitudeHem; // N,S,E,W hemisphere
        int _longitudeDeg;    // longitude in degrees
        int _longitudeMin;    // longitude in minutes
        int _longitudeSec;    // longitude in seconds

        int _decimalPlacesDM = 1;    // degree-minute display resolution in decimal places

        /// <summary>Constructor from DM or DEC to DM with elevation</summary>
        /// <param name="latitude">Latitude in degrees-minutes or decimal format</param>
        /// <param name="longitude">Longitude in degrees-minutes or decimal format</param>
        /// <param name="elevation">Elevation in metres</param>
        /// <param name="decimalPlacesDm">Decimal places of minutes</param>
        public Position(object latitude, object longitude, double elevation, int decimalPlacesDm = 1)
        {
            // If either argument is null nothing is stored, not even elevation, so every value
            // stays at its default and DecimalPlacesDM stays 1.
            if (latitude != null && longitude != null)
            {
                _decimalPlacesDM = decimalPlacesDm;

                // The non-short-circuit & makes both parses run, and the decimal path is taken
                // only when both values read as numbers. Otherwise both texts are treated as
                // degree-minute strings such as "S3330.0" and "E01815.0".
                if (Double.TryParse(latitude.ToString(), out _latitudeDec) & Double.TryParse(longitude.ToString(), out _longitudeDec))
                {
                    UpdateFromDec();
                }
                else
                {
                    _latitudeDM = latitude.ToString();
                    _longitudeDM = longitude.ToString();
                    UpdateFromDM();
                }

                _elevation = elevation;
            }
        }

        public double Elevation
        {
            get { return _elevation; }
            set { _elevation = value; }
        }

        #region Coordinate display functions

        public double LatitudeDec
        {
            get { return _latitudeDec; }
            set { _latitudeDec = value; UpdateFromDec(); }
        }

        public double LongitudeDec
        {
            get { return _longitudeDec; }
            set { _longitudeDec = value; UpdateFromDec(); }
        }

        public string LatitudeDM
        {
            get { return _latitudeDM; }
            set { _latitudeDM = value; UpdateFromDM(); }
        }

        public string LongitudeDM
        {
            get { return _longitudeDM; }
            set { _longitudeDM = value; UpdateFromDM(); }
        }

        public int DecimalPlacesDM
        {
            get { return _decimalPlacesDM; }
            set { _decimalPlacesDM = value; }
        }

        /// <summary>
        /// Only "S" here, or "W" for LongitudeHem, makes DMSToDec negate the value; any other text,
        /// null included, gives a positive coordinate.
        /// </summary>
        public string LatitudeHem
        {
            get { return _latitudeHem; }
            set { _latitudeHem = value; UpdateFromDMS(); }
        }

        /// <summary>
        /// Each DMS setter recomputes both decimals from the whole-number fields alone, so any
        /// fraction of a second the decimals held before is lost.
        /// </summary>
        public int LatitudeDeg
        {
            get { return _latitudeDeg; }
            set { _latitudeDeg = value; UpdateFromDMS(); }
        }

        public int LatitudeMin
        {
            get { return _latitudeMin; }
            set { _latitudeMin = value; UpdateFromDMS(); }
        }

        public int LatitudeSec
        {
            get { return _latitudeSec; }
            set { _latitudeSec = value; UpdateFromDMS(); }
        }

        public string LongitudeHem
        {
            get { return _longitudeHem; }
            set { _longitudeHem = value; UpdateFromDMS(); }
        }

        public int LongitudeDeg
        {
            get { return _longitudeDeg; }
            set { _longitudeDeg = value; UpdateFromDMS(); }
        }

        public int LongitudeMin
        {
            get { return _longitudeMin; }
            set { _longitudeMin = value; UpdateFromDMS(); }
        }

        public int LongitudeSec
        {
            get { return _longitudeSec; }
            set { _longitudeSec = value; UpdateFromDMS(); }
        }
        #endregion

        /// <summary>Update displayed spatial values</summary>
        public void Refresh()
        {
            // This rebuilds the DM strings and DMS fields from the decimals, and is how a changed
            // DecimalPlacesDM takes effect, since that setter reformats nothing.
            UpdateFromDec();
        }

        private void UpdateFromDec()
        {
            DecToDM();
            DecToDMS();
        }

        // need to get DEC and DMS from this
        private void UpdateFromDM()
        {
            // The DM strings are kept as given rather than reformatted; only the decimals and the
            // DMS fields are rebuilt from them.
            DMToDec();
            DecToDMS();
        }

        // need to get DEC and DM from this
        private void UpdateFromDMS()
        {
            DMSToDec();
            DecToDM();
        }

        public string PrintDMSLat
        {
            get
            {
                // The output is the hemisphere, three-digit degrees, then space-separated
                // two-digit minutes and seconds: S, 33, 30, 45 prints "S033 30 45".
                return _latitudeHem + _latitudeDeg.ToString("000") + _latitudeMin.ToString(" 00") + _latitudeSec.ToString(" 00");
            }
        }

        public string PrintDMSLon
        {
            get
            {
                return _longitudeHem + _longitudeDeg.ToString("000") + _longitudeMin.ToString(" 00") + _longitudeSec.ToString(" 00");
            }
        }

        /// <summary>Convert decimal degrees to deg-min string format</summary>
        private void DecToDM()
        {
            // Latitude and longitude run through the same loop, and isLatitude is cleared after
            // the first pass to switch the range limit, the hemisphere letters and the degree
            // width.
            double[] decimals = new double[2] { _latitudeDec, _longitudeDec };
            bool isLatitude = true;

            foreach (double dec in decimals)
            {
                int limit = isLatitude ? 90 : 180;
                string result = "";

                // A value outside ±90 for latitude or ±180 for longitude leaves that axis's
                // previous DM string unchanged.
                if ((dec <= limit) && (dec >= -limit))
                {
                    char hem = isLatitude ? (dec >= 0 ? 'N' : 'S') : (dec >= 0 ? 'E' : 'W');
                    string degFmt = isLatitude ? "{0:00}" : "{0:000}";
                    string minFmt = "{0:00." + "".PadRight(_decimalPlacesDM, '0') + "}";
                    double deg = Math.Floor(Math.Abs(dec));
                    // Example with one decimal place: -33.5 gives hemisphere S, deg 33 and min
                    // 30.0, written "S3330.0"; 18.25 as longitude gives "E01815.0".
                    double min = Math.Round((Math.Abs(dec) - deg) * 60, _decimalPlacesDM);
                    // Rounding can reach a full 60: 10.99999 gives 59.9994, rounded to 60.0, which
                    // becomes 0.0 while the degree rises to 11, giving "N1100.0".
                    if (min >= 60)
                    {
                        min -= 60;
                        deg++;
                    }

                    result = hem + string.Format(degFmt, deg) + string.Format(minFmt, min);

                    if (isLatitude)
                    {
                        _latitudeDM = result;
                    }
                    else
                    {
                        _longitudeDM = result;
                    }
                }

                isLatitude = false;
            }
        }

        /// <summary>Convert deg-min string format to decimal</summary>
        private void DMToDec()
        {
            // Both strings must be non-null, since each is read through dm.Length. A string that
            // does not start with N, S, E or W is skipped, and its decimal is left as it was.
            foreach (string dm in new string[2] { _latitudeDM, _longitudeDM })
            {
                if (dm.Length > 0 && "NSEW".Contains(dm.Substring(0, 1)))
                {
                    // The leading letter, not the loop position, picks the axis: N and S set
                    // latitude with two degree digits, E and W set longitude with three, and S or
                    // W make the value negative.
                    int sign = (dm.StartsWith("N") | dm.StartsWith("E")) ? 1 : -1;
                    int digits = (dm.StartsWith("N") | dm.StartsWith("S")) ? 2 : 3;
                    int pointIndex = dm.LastIndexOf(".");
                    double degree;
                    double minute;
                    // The point must sit exactly three characters after the degree digits, so
                    // minutes need two whole digits and a fraction. "S3330.0" has its point at 5 =
                    // 2 + 3, parses 33 and 30.0, and yields -(33 + 30/60) = -33.5; "S3330", with
                    // no point, is ignored.
                    if ((digits + 3 == pointIndex) && (double.TryParse(dm.Substring(1, digits), out degree) & double.TryParse(dm.Substring(digits + 1), out minute)))
                    {
                        minute = minute / 60;
                        double dec = sign * (degree + minute);

                        if ("NS".Contains(dm.Substring(0, 1)))
                        {
                            _latitudeDec = dec;
                        }
                        else
                        {
                            _longitudeDec = dec;
                        }
                    }
                }
            }
        }

        private void DMSToDec()
        {
            // Example: N, 33, 30, 36 gives 33 + 0.5 + 0.01 = 33.51.
            _latitudeDec = (_latitudeDeg + _latitudeMin / 60.0 + _latitudeSec / 3600.0) * ((_latitudeHem == "S") ? -1 : 1);
            _longitudeDec = (_longitudeDeg + _longitudeMin / 60.0 + _longitudeSec / 3600.0) * ((_longitudeHem == "W") ? -1 : 1);
        }

        private void DecToDMS()
        {
            // Degrees and minutes are truncated and only seconds are rounded: -33.5125 gives S,
            // 33, then 30.75 minutes kept as 30, then 45 seconds.
            _latitudeHem = (this._latitudeDec < 0) ? "S" : "N";
            double remain = Math.Abs(this._latitudeDec);
            this._latitudeDeg = (int)Math.Truncate(remain);
            double remainMin = (remain - _latitudeDeg) * 60;
            this._latitudeMin = (int)Math.Truncate(remainMin);
            double remainSec = (remainMin - this._latitudeMin) * 60;
            this._latitudeSec = (int)Math.Round(remainSec, 0);
            // Rounding can produce 60 seconds, which carry into minutes, and a minute count of 60
            // then carries into degrees: 10.99999 gives 10, 59, 59.96 rounded to 60, and ends as
            // 11, 0, 0.
            if (this._latitudeSec == 60)
            {
                this._latitudeSec = 0;
                this._latitudeMin++;
            }
            if (this._latitudeMin == 60)
            {
                this._latitudeMin = 0;
                this._latitudeDeg++;
            }

            this._longitudeHem = (this._longitudeDec < 0) ? "W" : "E";
            remain = Math.Abs(this._longitudeDec);
            this._longitudeDeg = (int)Math.Truncate(remain);
            remainMin = (remain - this._longitudeDeg) * 60;
            this._longitudeMin = (int)Math.Truncate(remainMin);
            remainSec = (remainMin - this._longitudeMin) * 60;
            this._longitudeSec = (int)Math.Round(remainSec, 0);
            if (this._longitudeSec == 60)
            {
                this._longitudeSec = 0;
                this._longitudeMin++;
            }
            if (this._longitudeMin == 60)
            {
                this._longitudeMin = 0;
                this._longitudeDeg++;
            }
        }
    }
}

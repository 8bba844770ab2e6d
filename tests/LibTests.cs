/*
 * Unit tests for the library's pure logic: each test builds a model or calls a helper with fixed
 * inputs and compares the derived values with worked results. They cover flight plan text, FIR
 * unit codes and limits, coordinate conversion both ways with rounding carries, risk ratings,
 * maintenance status and times, flight folio rates, duration strings, MD5 and elevation in feet.
 * The Fpl builder gives both flight-plan tests one base plan.
 */
using System;
using System.Globalization;
using Launchpad.LIB.Crypto;
using Launchpad.LIB.Helpers;
using Launchpad.LIB.Models;
using Xunit;
using Sev = Launchpad.LIB.Models.RiskAssessmentModel.Severity;
using Prob = Launchpad.LIB.Models.RiskAssessmentModel.Probability;

namespace Launchpad.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the constructor's culture setting runs before
    /// every test in the class.
    /// </summary>
    public class LibTests
    {
        // Position and FPL format numbers with the current culture; pin it so a comma-decimal machine passes.
        public LibTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Builds a plan with every required item; full adds an aircraft count of two, times,
        /// alternate, endurance, persons on board and a dinghy, while the short plan keeps a count
        /// of one, which the expected text prints with no number.
        /// </summary>
        static FplModel Fpl(bool full)
        {
            // Values are lower case and the identity has a hyphen, so the expected text checks
            // that both are upper-cased and the hyphen removed: ZS-abc becomes ZSABC.
            var f = new FplModel { AircraftIdentity = "ZS-abc", OtherInformation_18 = "rmk/test", EmergencyRadios = "v", AircraftColorMarkings = "white", N = "none", PilotInCommand = "smith" };
            f.Flight_8.Rules = "V"; f.Flight_8.Type = "G";
            f.Aircraft_9.Type = "M300"; f.Aircraft_9.WakeTurbulance = "L";
            f.Equipment_10.Navigation = "S"; f.Equipment_10.SSR = "C";
            f.Departure_13.Aerodrome = "FAOR";
            // Speed unit N with 45 prints as N0045, the speed padded to four digits, followed by
            // the level: N0045A015.
            f.Cruise_15.SpeedUnit = "N"; f.Cruise_15.CruiseSpeed = 45; f.Cruise_15.FlightLevel = "A015"; f.Cruise_15.Route = "dct";
            f.Destination_16.Aerodrome = "FAWB";
            f.SurvivalEquipment.S = "M"; f.SurvivalEquipment.J = "L";
            if (full)
            {
                f.Aircraft_9.Number = 2;
                // Times print as four digits with no colon: departure 07:05 gives FAOR0705, EET
                // 1:30 gives FAWB0130 and endurance 2:45 gives E/0245.
                f.Departure_13.TimeUTC = new DateTime(2024, 3, 1, 7, 5, 0);
                f.Destination_16.EET = new TimeSpan(1, 30, 0);
                f.Destination_16.Alternate1 = "fagc";
                f.Endurance = new TimeSpan(2, 45, 0);
                // Two persons on board print as P/002, and two aircraft as 02 before the type.
                f.PersonsOnBoard = 2;
                f.SurvivalDinghies.Number = 1; f.SurvivalDinghies.Capacity = 4; f.SurvivalDinghies.Cover = "orange";
            }
            else f.Aircraft_9.Number = 1;
            return f;
        }

        [Fact]
        public void FplText_AllItemsGiven()
        {
            Assert.Equal(
                "(FPL-ZSABC -VG\n-02M300/L-S/C\n-FAOR0705\n-N0045A015 DCT\n-FAWB0130 FAGC\n-RMK/TEST\n" +
                "-E/0245 P/002 R/V S/M J/L D/1 4 C ORANGE A/WHITE N/NONE C/SMITH)\n", Fpl(true).FPL);
        }

        [Fact]
        public void FplText_OptionalItemsAbsent()
        {
            // one aircraft: no count; no time, EET, endurance or dinghies: left empty; no POB: TBA
            Assert.Equal(
                "(FPL-ZSABC -VG\n-M300/L-S/C\n-FAOR\n-N0045A015 DCT\n-FAWB\n-RMK/TEST\n" +
                "-E/ P/TBA R/V S/M J/L D/ A/WHITE N/NONE C/SMITH)\n", Fpl(false).FPL);
        }

        /// <summary>
        /// The same code written to both setters maps to a speed unit name and an altitude unit
        /// name; an unknown code gives empty strings for both.
        /// </summary>
        [Theory]
        [InlineData("1", "KTS", "FL")]
        [InlineData("2", "MNO", "M")]
        [InlineData("3", "KPH", "FT")]
        [InlineData("9", "", "")]
        public void FirUnits(string code, string speed, string altitude)
        {
            var f = new FirModel { SpeedUnit = code, AltitudeUnit = code };
            Assert.Equal((speed, altitude), (f.SpeedUnit, f.AltitudeUnit));
        }

        /// <summary>
        /// FL245 reads as 24500, the level times 100; UNLTD gives 99999 and GND 0, while blank text
        /// or a number with a unit suffix gives null.
        /// </summary>
        [Theory]
        [InlineData("4500", 4500)]
        [InlineData("FL245", 24500)]
        [InlineData("UNLTD", 99999)]
        [InlineData("GND", 0)]
        [InlineData(" ", null)]
        [InlineData("1000FT", null)]
        public void FirLimitValue(string limit, int? expected)
        {
            Assert.Equal(expected, new FirModel { FirUpperLimit = limit }.FirUpperLimitValue);
        }

        [Fact]
        public void FirLimitValues_EachReadsItsOwnLimit()
        {
            var f = new FirModel { FirUpperLimit = "FL195", UirLowerLimit = "FL200", UirUpperLimit = "UNLTD" };
            // Three different limits are set, so a value property that read the wrong string would
            // show up.
            Assert.Equal(((int?)19500, (int?)20000, (int?)99999), (f.FirUpperLimitValue, f.UirLowerLimitValue, f.UirUpperLimitValue));
        }

        /// <summary>
        /// Minutes are the degree fraction times 60: 33.9249 gives 0.9249 × 60 = 55.494, so
        /// S3355.49 at two places; longitude degrees are padded to three digits, E01825.45.
        /// </summary>
        [Theory]
        [InlineData(-33.9249, 18.4241, 2, "S3355.49", "E01825.45")]
        [InlineData(10.99999, -0.5, 1, "N1100.0", "W00030.0")] // minutes round up to 60: carry into degrees
        public void Position_DecimalToDegreeMinutes(double lat, double lon, int places, string latDm, string lonDm)
        {
            var p = new Position(lat, lon, 0, places);
            Assert.Equal((latDm, lonDm), (p.LatitudeDM, p.LongitudeDM));
        }

        [Fact]
        public void Position_DecimalToDegreeMinuteSeconds()
        {
            // Seconds come from the minute fraction: 33.9249 gives 55.494 minutes, so 55, and
            // 0.494 × 60 = 29.64, rounded to 30; negative values give S and W.
            var p = new Position(-33.9249, -18.4241, 0);
            Assert.Equal(("S", 33, 55, 30, "W", 18, 25, 27),
                (p.LatitudeHem, p.LatitudeDeg, p.LatitudeMin, p.LatitudeSec, p.LongitudeHem, p.LongitudeDeg, p.LongitudeMin, p.LongitudeSec));
            var southEast = new Position(-25.9385, 27.9261, 1372);
            var northWest = new Position(51.5, -0.1275, 0);
            var carried = new Position(-25.49999, 28.99999, 0); // seconds round up to 60: carry into minutes, and on into degrees
            // Degrees print with three digits, minutes and seconds with two: 25.9385 gives 56.31
            // minutes and 18.6 seconds, so S025 56 19.
            Assert.Equal(("S025 56 19", "E027 55 34", "N051 30 00", "W000 07 39", "S025 30 00", "E029 00 00"),
                (southEast.PrintDMSLat, southEast.PrintDMSLon, northWest.PrintDMSLat, northWest.PrintDMSLon, carried.PrintDMSLat, carried.PrintDMSLon));
        }

        [Fact]
        public void Position_DegreeMinutesToDecimal()
        {
            // S2530.0 is 25 + 30/60 = 25.5, negated for S; E02815.0 is 28 + 15/60 = 28.25.
            var p = new Position("S2530.0", "E02815.0", 0);
            Assert.Equal((-25.5, 28.25), (p.LatitudeDec, p.LongitudeDec));
            p.LatitudeDM = "N2x30.0"; // unreadable degrees: rejected, decimal unchanged
            Assert.Equal(-25.5, p.LatitudeDec);
            p.LatitudeDM = "S25"; // too short, or empty: rejected too
            p.LongitudeDM = "";
            Assert.Equal((-25.5, 28.25), (p.LatitudeDec, p.LongitudeDec));
            var latitudeDM = new Position("S2530.0", 28.25, 0); // one in degrees-minutes, the other a number
            var longitudeDM = new Position(-25.5, "E02815.0", 0);
            Assert.Equal((-25.5, 28.25, -25.5, 28.25), (latitudeDM.LatitudeDec, latitudeDM.LongitudeDec, longitudeDM.LatitudeDec, longitudeDM.LongitudeDec));
        }

        [Fact]
        public void Position_DegreeMinuteSecondsToDecimal()
        {
            // After the initializer sets the parts, 33° 30′ 36″ S is 33 + 30/60 + 36/3600 = 33.51,
            // negated; longitude sets only degrees and W, giving −18.
            var p = new Position(0, 0, 0) { LatitudeDeg = 33, LatitudeMin = 30, LatitudeSec = 36, LatitudeHem = "S", LongitudeDeg = 18, LongitudeHem = "W" };
            Assert.Equal(-33.51, p.LatitudeDec, 9);
            Assert.Equal(-18, p.LongitudeDec, 9);
            // The degrees-minutes text follows the parts: 30 minutes 36 seconds give 30.6 minutes.
            Assert.Equal(("S3330.6", "W01800.0"), (p.LatitudeDM, p.LongitudeDM));
        }

        /// <summary>
        /// The probability's digit comes before the severity's letter, Frequent and Catastrophic
        /// giving 5A; either factor not assessed gives --, Not Assessed and code 0.
        /// </summary>
        [Theory]
        [InlineData(Prob.NotAssessed, Sev.Minor, "--", "Not Assessed", 0)]
        [InlineData(Prob.Frequent, Sev.NotAssessed, "--", "Not Assessed", 0)]
        [InlineData(Prob.Frequent, Sev.Catastrophic, "5A", "Unacceptable", 3)]
        [InlineData(Prob.Remote, Sev.Major, "3C", "Acceptable with mitigation", 2)]
        [InlineData(Prob.Improbable, Sev.Negligible, "2E", "Acceptable", 1)]
        public void Risk_RatingAssessmentCode(Prob p, Sev s, string rating, string text, int code)
        {
            var a = new RiskAssessmentModel { ProbabilityRating = p, SeverityRating = s };
            var r = new RiskAssessmentModel { RevisedProbabilityRating = p, RevisedSeverityRating = s };
            Assert.Equal((rating, text, code), (a.RiskRating, a.RiskAssessment, a.RiskCode));
            Assert.Equal((rating, text, code), (r.RevisedRiskRating, r.RevisedRiskAssessment, r.RevisedRiskCode));
        }

        /// <summary>
        /// As expected here: a sign-off gives Complete; assigned personnel gives Busy even with
        /// flown past due; with personnel 0 a past start or flown past due gives Overdue, neither
        /// gives Next; personnel −1 gives Unknown.
        /// </summary>
        [Theory]
        [InlineData(true, 5, -10, 0, 10, MaintenanceStatus.Complete)]
        [InlineData(false, 5, -10, 20, 10, MaintenanceStatus.Busy)]
        [InlineData(false, 0, 0, 100, 100, MaintenanceStatus.Next)]
        [InlineData(false, 0, -1, 0, 100, MaintenanceStatus.Overdue)]
        [InlineData(false, 0, 1, 101, 100, MaintenanceStatus.Overdue)]
        [InlineData(false, -1, 1, 0, 100, MaintenanceStatus.Unknown)]
        public void Maintenance_Status(bool signed, int personnel, int startDays, int flown, int due, MaintenanceStatus expected)
        {
            // Unsigned rows use DateTime.MinValue; start times are relative to the clock when the
            // test runs.
            var m = new MaintenanceModel { SignedTime = signed ? DateTime.Now : DateTime.MinValue, IdPersonel = personnel, StartTime = DateTime.Now.AddDays(startDays), FlownMinutes = flown, DueMinutes = due };
            Assert.Equal(expected, m.Status);
        }

        [Fact]
        public void Maintenance_Times()
        {
            var m = new MaintenanceModel { FlownMinutes = 700, DueMinutes = 600 };
            // Remaining is due less flown: 600 − 700 = −100 minutes, that is −1:40.
            Assert.Equal((new TimeSpan(11, 40, 0), new TimeSpan(10, 0, 0), new TimeSpan(-1, -40, 0)), (m.FlownTime, m.DueTime, m.RemainingTime));
        }

        /// <summary>
        /// The rate is battery used per minute between blocks: (100 − 50) / 25 = 2.0.
        /// </summary>
        [Theory]
        [InlineData(25, 100, 50, 2.0)]
        [InlineData(0, 100, 50, 0.0)] // no time between blocks: no rate
        public void FlightFolio_FlightTimeAndDischargeRate(int minutes, double start, double end, double rate)
        {
            var off = new DateTime(2024, 3, 1, 10, 0, 0);
            var f = new FlightFolioModel { OffBlocks = off, OnBlocks = off.AddMinutes(minutes), BatteryStart = start, BatteryEnd = end };
            Assert.Equal((TimeSpan.FromMinutes(minutes), rate), (f.FlightTime, f.DischargeRate));
        }

        [Theory]
        [InlineData(125, "2:05")]
        [InlineData(-75, "-1:15")]
        public void MinutesToDuration(int minutes, string expected) => Assert.Equal(expected, Formatting.MinutesToDuration(minutes));

        /// <summary>
        /// Text that cannot be read gives −1; a leading minus applies to the whole value.
        /// </summary>
        [Theory]
        [InlineData("2:05", 125)]
        [InlineData("-1:30", -90)]
        [InlineData("x:05", -1)]
        public void DurationToMinutes(string duration, int expected) => Assert.Equal(expected, Formatting.DurationToMinutes(duration));

        /// <summary>
        /// The expected value is the MD5 digest of abc in uppercase hex digits.
        /// </summary>
        [Fact]
        public void Md5_UppercaseHex() => Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5.CreateHashString("abc"));

        /// <summary>
        /// 1000 gives 3281, that is 1000 × 3.28084 = 3280.84 rounded to the nearest whole foot.
        /// </summary>
        [Fact]
        public void Result_ElevationImperial_RoundsFeet() => Assert.Equal(3281, new Result { Elevation = 1000 }.ElevationImperial);
    }
}

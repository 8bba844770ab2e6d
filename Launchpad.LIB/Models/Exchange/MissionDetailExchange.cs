/*
 * Extends MissionModel with an operator, a client and lists of aircraft, personnel, batteries,
 * cameras, radios, flights and defects. These are plain settable properties with no initial
 * values, so each one is null until assigned.
 */
using System.Collections.Generic;

using Launchpad.LIB.Models;

namespace Launchpad.LIB.Models.Exchange
{
    public class MissionDetailExchange : MissionModel
    {
        public OperatorModel Operator { get; set; }
        public ClientModel Client { get; set; }
        public List<AircraftModel> ListOfAircraft { get; set; }
        public List<PersonnelModel> ListOfKeyPersonnel { get; set; }
        public List<PersonnelModel> ListOfCrew { get; set; }
        public List<BatteryModel> ListOfBattery { get; set; }
        public List<CameraModel> ListOfCameras { get; set; }
        public List<RadioModel> ListOfRadios { get; set; }
        public List<FlightFolioModel> ListOfFlights { get; set; }
        public List<RpasDefectModel> ListOfDefects { get; set; }
    }
}

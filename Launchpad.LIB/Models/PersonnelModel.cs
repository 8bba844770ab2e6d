/*
 * Holds one staff member as a plain record: identity and contact details, qualification flags,
 * licence numbers, a series of expiry dates, a role number and a password. It holds no logic of
 * its own.
 */
using System;

namespace Launchpad.LIB.Models
{
    public class PersonnelModel
    {
        public Int64 IdPersonnel { get; set; }
        public String OperatorCode { get; set; }
        public String EmpNumber { get; set; }
        public String EmpStatus { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        /// <summary>
        /// Every date here is a non-nullable DateTime, so a date that was never set reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DateOfBirth { get; set; }
        public String IdNumber { get; set; }
        public String ContactNumber { get; set; }
        public String Email { get; set; }
        public Boolean QualificationPilot { get; set; }
        public Boolean QualificationObserver { get; set; }
        public Boolean QualificationBVLOS { get; set; }
        public Boolean QualificationEVLOS { get; set; }
        public Boolean QualificationRMT { get; set; }
        public String LicenceNumber { get; set; }
        public String RMTLicenceNumber { get; set; }
        public DateTime LicenceExpires { get; set; }
        public DateTime RMTLicenceExpires { get; set; }
        public DateTime InstructorExpires { get; set; }
        public DateTime MedicalExpires { get; set; }
        public DateTime AvsecExpires { get; set; }
        public DateTime DGExpires { get; set; }
        public DateTime ClearanceExpires { get; set; }
        public DateTime ProfCheckExpires { get; set; }
        public DateTime SmsExpires { get; set; }
        public DateTime QaExpires { get; set; }
        public DateTime CrmExpires { get; set; }
        public DateTime DriversExpires { get; set; }
        public Int32 LanguageProfLevel { get; set; }
        public DateTime LanguageProfExpires { get; set; }
        public DateTime BackgroundCheck { get; set; }
        /// <summary>
        /// SiteRole is stored as a plain Int32, while UserModel keeps a property of the same name
        /// typed as the UserRole enum, so copying between them needs a cast.
        /// </summary>
        public Int32 SiteRole { get; set; }
        public String Password { get; set; }
        public DateTime ExpiryDate { get; set; }
    }
}

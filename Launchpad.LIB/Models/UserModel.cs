/*
 * Defines access roles and a user record holding identity, credentials, role, validity flags,
 * status, a token and a free-form Tag object.
 */
using System;

using Launchpad.LIB.Models;

namespace Launchpad.LIB.Models
{
    /// <summary>
    /// The role numbers are not consecutive, with Crew at 4 and SystemAdmin at 9, and an unset
    /// SiteRole reads as None.
    /// </summary>
    public enum UserRole
    {
        SystemAdmin = 9,
        Crew = 4,
        Administrator = 3,
        Coordinator = 2,
        User = 1,
        None = 0
    }

    public class UserModel
    {
        UserRole _siteRole;

        public Int64 IdPersonnel { get; set; }
        public String LastName { get; set; }
        public String FirstName { get; set; }
        public String OperatorCode { get; set; }
        public String Email { get; set; }
        public String Password { get; set; }

        public UserRole SiteRole
        {
            get { return _siteRole; }
            set { _siteRole = value; }
        }

        public Boolean ValidPilot { get; set; }

        public Boolean ValidRMT { get; set; }

        public String Status { get; set; }

        public object Tag { get; set; }

        public String Token { get; set; }
    }
}

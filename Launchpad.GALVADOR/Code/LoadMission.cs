using Launchpad.GALVADOR.Models;
using Launchpad.LIB.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Launchpad.GALVADOR.Code
{
    /// <summary>
    /// Returns 0 when the session user or mission is cleared, 1 when the page must reload the
    /// session's mission, 2 when the page already shows it.
    /// </summary>
    public class LoadMission
    {
        /// <summary>
        /// Decide whether the app must clear previous mission, load a new one or does nothing
        /// </summary>
        public static int ClearLoadOrContinue(string currentMission)
        {

            //error. Operator or missionId has been cleared
            if (App.SessionUser.Email == "" | App.SessionSettings.MissionId < 1) return 0;
            //current landing page still present, but new picker request
            else if (currentMission == null) return 1;
            //new picker item picked
            else if(currentMission != App.SessionSettings.MissionReference) return 1;
            //current landing page still present, no picker request
            return 2;
        }

    }
}

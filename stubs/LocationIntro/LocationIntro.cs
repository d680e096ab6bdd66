// Stand-in for the LocationIntro plug-in, not that plug-in: only whether the player is in its home
// zone (State.InHome, set by the host), and its listing as "taltato.locationintro" when loaded.
using BepInEx;

namespace TALTATO.LocationIntro
{
    [BepInPlugin("taltato.locationintro", "LocationIntro", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }

    public static class State
    {
        public static bool InHome { get; set; }
    }
}

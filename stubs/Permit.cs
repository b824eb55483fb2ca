// STAND-IN for the licence (Permit): the real one reads the customer's licence; this one ALWAYS REFUSES.
// Every module flag is false and every check fails, so licensed features, modules and customer variants stay off;
// the restricting flags (Trial, Viewer) are on.
namespace Flux
{
    /// <summary>The licence: which modules and variants are permitted. Stand-in: nothing is.</summary>
    public static class Permit
    {
        public static bool Bend => false;
        public static bool BendCell => false;
        public static bool Boost => false;
        public static bool BoostTZLaser => false;
        public static bool CAD2D => false;
        public static bool Edit2D => false;
        public static bool Fold => false;
        public static bool FormDB => false;
        public static bool GripperTool => false;
        public static bool Hoops => false;
        public static bool Laser => false;
        public static bool Layout => false;
        /// <summary>The logo image (under wad:ui/) of the licensee; refused: the program's own</summary>
        public static string Logo => "logo.png";
        public static bool MachineDB => false;
        public static bool MaterialDB => false;
        public static bool OneCore => false;
        public static bool Punch => false;
        public static bool Report => false;
        public static bool SFDelem => false;
        public static bool ShopFloor => false;
        public static bool Taldelor => false;
        /// <summary>Trial mode (no NC output): refused, so on</summary>
        public static bool Trial => true;
        public static bool Trim => false;
        public static bool Trumpf => false;
        public static bool Valdano => false;
        /// <summary>Viewer-only licence: refused, so on</summary>
        public static bool Viewer => true;
    }
}

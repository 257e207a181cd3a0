/*
 * Holds the plugin's spiral settings and exposes one shared instance, Defaults, that the menu
 * handlers read. ReadConfigFile must run before Defaults is used; it always leaves Defaults
 * non-null, loaded from the user file or built from constructor values. WriteConfigFile saves
 * Defaults back to the same path.
 */
using System.ComponentModel;
using CamBam;
using CamBam.Geom;

namespace CADExtras
{
    public class CADExtrasConfig : AppConfiguration
    {
        /// <summary>
        /// These values match the DefaultValue attributes. XmlSerializer omits an element whose
        /// value equals its default, and a missing element keeps the constructor value, so saved
        /// and fresh instances agree.
        /// </summary>
        public CADExtrasConfig()
        {
            FlatSpiralStepover = 1.0;
            FlatSpiralRadius = 5.0;
            SpiralDirection = RotationDirection.CCW;
        }
        
        [DefaultValue(1.0)]
        public double FlatSpiralStepover { get; set; }
        
        [DefaultValue(5.0)]
        public double FlatSpiralRadius { get; set; }
        
        [DefaultValue(RotationDirection.CCW)]
        public RotationDirection SpiralDirection { get; set; }

        public static string UserConfigFilename
        {
            // Reading and writing both go through this property, so they always target the same
            // file.
            get { return FileUtils.GetFullPath(StringCodec.DecodeBase64("ewAkAGMAbwBtAG0AbwBuAH0AXABDAGEAbQBCAGEAbQAgAHAAbAB1AHMAIAAwAC4AOQAuADgAXAA="), StringCodec.DecodeBase64(""));}
        }
        public static CADExtrasConfig Defaults;
        public static bool WriteConfigFile()
        {
            // If ReadConfigFile has not run yet, Defaults is null and nothing is written.
            if (Defaults == null)
                return false;
            return Defaults.WriteConfigFile(UserConfigFilename);
        }
        public static bool ReadConfigFile()
        {
            CADExtrasConfig cfg = ReadConfigFile<CADExtrasConfig>(UserConfigFilename);
            if (cfg != null)
                Defaults = cfg;
            else
                Defaults = new CADExtrasConfig();
            // Returns true only when a file was loaded; on false, Defaults still holds usable
            // constructor values.
            return (cfg != null);
        }

        
    }
}

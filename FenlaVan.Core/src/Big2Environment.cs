using System;

namespace FenlaVan.Core
{
    /// <summary>
    /// How the program runs, taken from the settings that ship beside the executable
    /// ("configProperties" of FenlaVan.Main.runtimeconfig.json: FenlaVan.Core.RunMode, FenlaVan.Core.DevLevel).
    /// </summary>
    public static class Big2Environment
    {
        /// <summary>
        /// Runtime when the setting is absent or unknown.
        /// </summary>
        public static EnumBig2RunMode RunMode
        {
            get { return GetSetting("FenlaVan.Core.RunMode", EnumBig2RunMode.Runtime); }
        }

        public static EnumBig2DevLevel DevLevel
        {
            get { return GetSetting("FenlaVan.Core.DevLevel", EnumBig2DevLevel.None); }
        }

        private static T GetSetting<T>(string name, T defaultValue) where T : struct
        {
            T value;
            return Enum.TryParse(AppContext.GetData(name) as string, out value) ? value : defaultValue;
        }
    }

    public enum EnumBig2RunMode
    {
        Runtime,
        Developer,
        /// <summary>
        /// The server's channel is called in the same process instead of over HTTP.
        /// </summary>
        Direct,
    }

    public enum EnumBig2DevLevel
    {
        None,
        Java,
    }
}

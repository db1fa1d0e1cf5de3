namespace PelteRex.CommonResources.PNRHelpers
{
    #region using directives

    using System;

    #endregion

    /// <summary>
    /// Identify sensors and its characteristics and refer to them in a consistent way.
    /// </summary>
    [Flags]
    public enum LUIDFlags : byte
    {
        /// <summary>
        /// Stored in one byte; each flag uses one bit, so all eight bits are taken and any new flag
        /// needs a wider type.
        /// </summary>
        None = 0x00,        
        Calibrated =    1 << 0,
        Physical =      1 << 1,
        Ms_ext =        1 << 2,
        Android_ext =   1 << 3,
        Synthetic =     1 << 4,
        Reserved =      1 << 5,
        Not_exposed =   1 << 6,
        Custom =        1 << 7,
    }
}

namespace Ixdalin.Core.Enumerations
{
    /// <summary>
    /// The panel products; the value is the product byte the panel reports in its WhatAreYou reply.
    /// </summary>
    public enum ProductIds
    {
        D8103 = 0x01,
        D9412Gv3 = 0x02,
        D9412GV4 = 0x03,
        D9412GV4L = 0x04,
        B9512G = 0x05,
        B9512G_PV4 = 0x06,
        Panel_Emulation = 0x7F
    }
}

using System;
using SeltaliaAsync;
namespace Seltalia.Shared{

    /// <summary>
    /// Bit flags; each aspect must keep its own power of two so that aspects can be combined.
    /// </summary>
    [Flags]
    public enum Aspect
    {
        Armor = 1, // does not need to be set for monsters    
        NoArmor = 2, // Skill des Aspektes wird ignoriert
    
        Massive = 4,
        Light = 8,
    
        Melee = 16,
        Ranged = 32,
       
        Horde = 64,
        Demon = 128,
        Undead = 256,
        
        /// <summary>
        /// From here on the values are written in hex, continuing the doubling.
        /// </summary>
        Hero  = 512, // from 0x200

        /// <summary>
        /// 0x400 is 1024, the next bit after Hero at 512.
        /// </summary>
        Structure = 0x400,

        [Hidden]
        IgnoreArmorPercent = 0x800,
        None = 0,
    }
}

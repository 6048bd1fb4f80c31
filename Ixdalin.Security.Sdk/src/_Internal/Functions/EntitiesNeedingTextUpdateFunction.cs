using System;
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <summary>
    ///     A Type of function for finding out if any entity text has changed
    /// </summary>
    internal class EntitiesNeedingTextUpdateFunction : IFunction<List<int>>
    {
        /// <summary>
        ///     The constructor for the EntitiesNeedingTextUpdateFunction
        /// </summary>
        /// <param name="entityTextType"></param>
        public EntitiesNeedingTextUpdateFunction(EntityTextTypes entityTextType)
        {
            // Only the text type is set here; Language, ConfiguredItems, CachedEntityTextList and
            // CrcsSupported must be assigned before use.
            EntityTextType = entityTextType;
        }

        /// <summary>
        ///     The Entity Text Type that determines which CRC commands to send to the panel
        /// </summary>
        public EntityTextTypes EntityTextType { get; set; }

        /// <summary>
        ///     The language to get the crcs for
        /// </summary>
        public Languages Language { get; set; }

        /// <summary>
        ///     The configured numbers of the entities of type EntityTextType
        /// </summary>
        public List<int> ConfiguredItems { get; set; }

        /// <summary>
        ///     This is a list of all of the EntityText which are currently cached in the guest SDK
        /// </summary>
        public List<EntityText> CachedEntityTextList { get; set; }

        /// <summary>
        ///     This flag is set to true if the panel supports CRCs and false otherwisee
        /// </summary>
        public bool CrcsSupported { get; set; }

        /// <summary>
        ///     Produces a ToString for the function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The format indexes are out of order so CrcsSupported is printed before
            // ConfiguredItems. The configured indexes are printed comma separated, for example
            // "1,2,5".
            return string.Format("EntityTextType: {0}, CrcsSupported: {2}, ConfiguredItems: {1}", EntityTextType, string.Join(",", ConfiguredItems), CrcsSupported);
        }
    }
}

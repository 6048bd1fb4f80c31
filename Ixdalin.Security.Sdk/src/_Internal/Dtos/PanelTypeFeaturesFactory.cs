using System;
using System.Collections.Generic;
using Ixdalin.Core.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    /// <summary>
    /// Maps each product id to its fixed feature counts. One static dictionary is filled once when
    /// the type is first used and is only read after that. Every instance shares it, and
    /// GetFeatures is the only way to read it.
    /// </summary>
    internal class PanelTypeFeaturesFactory
    {
        // NOTE: Different panel variants may require additions/refinement to the specific counts as found in the panel from 
        // the specs....
        private static readonly Dictionary<ProductIds, PanelTypeFeatures> PanelTypeFeatureDictionary;

        /// <summary>
        /// Dictionary.Add throws on a repeated key. Adding the same product id twice would make the
        /// type initialiser fail, and every later use of the class would then throw a
        /// TypeInitializationException.
        /// </summary>
        static PanelTypeFeaturesFactory()
        {
            PanelTypeFeatureDictionary = new Dictionary<ProductIds, PanelTypeFeatures>();
            // One area, 8 control centres, 16 points and no cameras or doors, so both support
            // flags are false. Its 3 onboard outputs give NumberOfOutputs 3, with relay addresses
            // 253 to 255.
            PanelTypeFeatureDictionary.Add ( 
                ProductIds.D8103,
                new PanelTypeFeatures()
                {
                    NumberOfAreas = 1,
                    NumberOfCameras = 0,
                    NumberOfControlCenters = 8,
                NumberOfDoors = 0,
                HasRelaysABC = true,
                NumberOfOnboardOutputs = 3,
                NumberOfOffboardOutputs = 0,
                OnboardOutputStartNumber = 253, // panel omits 1,2,3 for numbering as they are historically A,B,C
                NumberOfPoints = 16,
                });

            // 28 offboard plus 3 onboard outputs give NumberOfOutputs 31. Two cameras make
            // SupportsCameras true, and zero doors leave SupportsDoors false.
            PanelTypeFeatureDictionary.Add ( 
                ProductIds.D9412Gv3,
                new PanelTypeFeatures()
                {
                    NumberOfAreas = 2,
                    NumberOfCameras = 2,
                    NumberOfControlCenters = 8,
                    NumberOfDoors = 0,
                    HasRelaysABC = true,
                    NumberOfOnboardOutputs = 3,
                    NumberOfOffboardOutputs = 28, // 7 modules (D8125/G) at 4 relays each
                    OnboardOutputStartNumber = 253,
                    NumberOfPoints = 28, // up to 7 expander boards!
                });

            // Four areas and four cameras, 48 points and 53 outputs in total, with the onboard
            // relays again starting at 253.
            PanelTypeFeatureDictionary.Add ( 
                ProductIds.D9412GV4,
                new PanelTypeFeatures()
                {
                    NumberOfAreas = 4,
                    NumberOfCameras = 4,
                    NumberOfControlCenters = 8,
                    NumberOfDoors = 0,
                    HasRelaysABC = true,
                    NumberOfOnboardOutputs = 3,
                    NumberOfOffboardOutputs = 50, // 7 modules (D8125/G) + 6 PGx03/D9210 modules
                    OnboardOutputStartNumber = 253,
                    NumberOfPoints = 48, // up to 7 expander boards!
                });

            // This is the first model here with doors: 4 of them, so SupportsDoors is true. It has
            // 12 control centres, 96 points, and 91 outputs in total.
            PanelTypeFeatureDictionary.Add ( 
                ProductIds.D9412GV4L,
                new PanelTypeFeatures()
                {
                    NumberOfAreas = 6,
                    NumberOfCameras = 6,
                    NumberOfControlCenters = 12, // same as D7412GV4
                    NumberOfDoors = 4,
                    HasRelaysABC = true,
                    NumberOfOnboardOutputs = 3,
                    NumberOfOffboardOutputs = 88, // 9 D8125/G modules + 14 D9210/G modules
                    OnboardOutputStartNumber = 253,
                    NumberOfPoints = 96,
                });

            // No A, B, C relays, and onboard outputs start at 1, so the derived relay addresses
            // are 1, 2 and 3. It has 8 areas, cameras and doors, 99 points, and 99 outputs in
            // total.
            PanelTypeFeatureDictionary.Add ( 
                ProductIds.B9512G,
                new PanelTypeFeatures()
                {
                    NumberOfAreas = 8,
                    NumberOfCameras = 8,
                    NumberOfControlCenters = 16,
                    NumberOfDoors = 8,
                    HasRelaysABC = false,
                    NumberOfOnboardOutputs = 3, // labelled DLY, STRB, STRB
                    NumberOfOffboardOutputs = 96, // i.e. 24 modules
                    OnboardOutputStartNumber = 1,
                    NumberOfPoints = 99, // up to 21 expander boards!
                });

            // The largest counts in the table: 32 areas, control centres and doors, 16 cameras,
            // 599 points, and 599 outputs in total, with onboard outputs starting at 1.
            PanelTypeFeatureDictionary.Add ( 
                ProductIds.B9512G_PV4,
                new PanelTypeFeatures()
                {
                    NumberOfAreas = 32,
                    NumberOfCameras = 16,
                    NumberOfControlCenters = 32,
                    NumberOfDoors = 32,
                    HasRelaysABC = false,
                    NumberOfOnboardOutputs = 3,
                    NumberOfOffboardOutputs = 596, // 149xD130B output modules with 4 outputs each
                    OnboardOutputStartNumber = 1,
                    NumberOfPoints = 599, // up to 149 expander boards!
                });

            // Uses the same counts as the previous entry except for 8 doors and an onboard start
            // of 253. The relay addresses are therefore 253 to 255 even though HasRelaysABC is
            // false.
            PanelTypeFeatureDictionary.Add ( 
                ProductIds.Panel_Emulation,
                new PanelTypeFeatures()
                {
                    NumberOfAreas = 32,
                    NumberOfCameras = 16,
                    NumberOfControlCenters = 32,
                    NumberOfDoors = 8,
                    HasRelaysABC = false,
                    NumberOfOnboardOutputs = 3,
                    NumberOfOffboardOutputs = 596, // 149xD130B output modules with 4 outputs each
                    OnboardOutputStartNumber = 253,
                    NumberOfPoints = 599, // up to 149 expander boards!
                });
        }

        /// <summary>
        /// Returns the shared instance stored for the id rather than a copy, so any internal setter
        /// used on the result changes the table for every caller.
        /// </summary>
        public PanelTypeFeatures GetFeatures(ProductIds productId)
        {
            try
            {
                return PanelTypeFeatureDictionary[productId];
            }
            catch( Exception exception)
            {
                // An id that is not in the table raises a plain Exception naming the id, with the
                // original lookup exception kept as the inner exception.
                throw new Exception(string.Format("No PanelTypeFeatures for product id {0}", productId), exception );
            }
        }
    }
}

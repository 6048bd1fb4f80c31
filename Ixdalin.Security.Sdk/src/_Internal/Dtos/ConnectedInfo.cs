/*
 * Records what the panel reported at login: the panel time, an optional user index, bit arrays of
 * configured areas, cameras, doors, outputs and points, and the supported features.
 */
using System;
using System.Collections;
using Ixdalin.Security.Sdk.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class ConnectedInfo
    {
        public ConnectedInfo ()
        {
            // Each bit array starts as an empty array of length zero rather than null, so code can
            // read Length or enumerate it before the login data arrives.
            ConfiguredAreas = new BitArray ( new bool [ 0 ] );
            ConfiguredCameras = new BitArray ( new bool [ 0 ] );
            ConfiguredDoors = new BitArray ( new bool [ 0 ] );
            ConfiguredOutputs = new BitArray ( new bool [ 0 ] );
            ConfiguredPoints = new BitArray ( new bool [ 0 ] );
        }

        public DateTime PanelTimeAtLogin { get; set; }
        public int? UserIndex { get; set; }

        public BitArray ConfiguredAreas { get; set; }
        public BitArray ConfiguredCameras { get; set; }
        public BitArray ConfiguredDoors { get; set; }
        public BitArray ConfiguredOutputs { get; set; }
        public BitArray ConfiguredPoints { get; set; }

        public SupportedFeatures SupportedFeatures { get; set; }
    }
}

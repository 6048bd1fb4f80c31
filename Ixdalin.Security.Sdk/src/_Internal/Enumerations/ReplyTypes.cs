namespace Ixdalin.Security.Sdk._Internal.Enumerations {
    /// <summary>
    /// The different Reply types that may make up the data portion of the response.
    /// </summary>
    internal enum ReplyTypes {
        /// <summary>The area states reply.</summary>
        AreaStates = 0x00,


        /// <summary>The output off reply.</summary>
        OutputOff = 0x01,


        /// <summary>The output on reply.</summary>
        OutputOn = 0x02,


        /// <summary>The output states reply.</summary>
        OutputStates = 0x03,


        /// <summary>The panel status reply.</summary>
        PanelStatus = 0x04,


        /// <summary>The protocol login reply.</summary>
        ProtocolLogin = 0x05,


        /// <summary>The user login reply.</summary>
        UserLogin = 0x06,


        /// <summary>The panel identity reply.</summary>
        WhatAreYou = 0x07,


        /// <summary>The get time reply.</summary>
        GetTime = 0x08,


        /// <summary>The batch configured items reply.</summary>
        BatchConfiguredItems = 0x09,


        /// <summary>The configured areas reply.</summary>
        ConfiguredAreas = 0x0A,


        /// <summary>The configured doors reply.</summary>
        ConfiguredDoors = 0x0B,


        /// <summary>The configured cameras reply.</summary>
        ConfiguredCameras = 0x0C,


        /// <summary>The configured outputs reply.</summary>
        ConfiguredOutputs = 0x0D,


        /// <summary>The configured points reply.</summary>
        ConfiguredPoints = 0x0E,


        /// <summary>The camera name reply.</summary>
        CameraName = 0x0F,


        /// <summary>The camera live data reply.</summary>
        CameraLiveData = 0x10,


        /// <summary>The area crcs reply.</summary>
        AreaCrcs = 0x11,


        /// <summary>The area text reply.</summary>
        AreaText = 0x12,


        /// <summary>The door text reply.</summary>
        DoorText = 0x13,


        /// <summary>The door crcs reply.</summary>
        DoorCrcs = 0x14,


        /// <summary>The output crcs reply.</summary>
        OutputCrcs = 0x15,


        /// <summary>The point crcs reply.</summary>
        PointCrcs = 0x16,


        /// <summary>The point text reply.</summary>
        PointText = 0x17,


        /// <summary>The output text reply.</summary>
        OutputText = 0x18,


        /// <summary>The points in area reply.</summary>
        PointsInArea = 0x19
    }
}

namespace Ixdalin.Security.Sdk.Enumerations
{
    /// <summary>
    /// Values rise with progress, so a phase can be compared with another to tell how far
    /// connecting has got; gaps leave room between steps.
    /// </summary>
    public enum ConnectionPhases
    {
        /// <summary>zero if not connecting</summary>
        NotConnected = 0,

        /// <summary>before 'b' connection raised</summary>
        EstablishingTransport = 10,

        /// <summary>before 'b' connection raised</summary>
        IdentifyingPanel = 65,

        /// <summary>after 'b' connection raised as 20; until we receive CtpPanelTime</summary>
        ValidatingApplicationProtoccol = 70,

        /// <summary>after first CtpPanelTime) until we created Panel list and start list V</summary>
        ValidatingUser = 75,

        /// <summary>Get Angel Data (capabilities etc.); after 'V' was sent or received or'A' received</summary>
        RetrievingPanelDetails = 80,

        /// <summary>Get Angel Data (capabilities etc.); after 'V' was sent or received or'A' received</summary>
        RetrievingUserRights = 85,

        /// <summary>Get Angel Data (capabilities etc.); after 'V' was sent or received or'A' received</summary>
        ValidatingCertificate = 90,

        /// <summary>between 'V' and 'X'.Gets all current state, after 'A' received</summary>
        ConnectionComplete = 100
    }
}

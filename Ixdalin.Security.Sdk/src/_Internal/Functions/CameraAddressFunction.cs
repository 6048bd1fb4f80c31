/*
 * Holds the inputs for a camera address request: the camera number, the panel host address, the
 * image size and a transaction id. The constructor sets the image size to Large, so a caller that
 * never sets it gets that size.
 */
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class CameraAddressFunction : IFunction<CameraAddressReply>
    {
        public CameraAddressFunction()
        {
            ImageSize = ImageSizes.Large;
        }

        public int CameraNumber { get; set; }
        public string PanelHostAddress { get; set; }

        public ImageSizes ImageSize { get; set; }

        /// <summary>
        ///     Gets or sets the Transaction id.
        /// </summary>
        /// <value>
        ///     The Transaction id.
        /// </value>
        public string TransactionId { get; set; }
    }
}

/*
 * Adds a Basic Authorization header, built from the token, to each RestSharp request that has none
 * yet; CbsTransportProvider installs it on its REST client.
 */
using RestSharp.Authenticators;
using RestSharp;
using System;
using System.Linq;

namespace Ixdalin.TransportProvider
{
    public class CbsAuthenticator : IAuthenticator
    {
        private readonly string _header;
        public CbsAuthenticator(string token)
        {
            if (token == null)
                throw new ArgumentNullException(nameof(token));
            _header = "Basic " + token;
        }

        public void Authenticate(IRestClient client, IRestRequest request)
        {
            // The header name match ignores case, so a header the caller already set as
            // 'authorization' is kept.
            if (!request.Parameters
                .Any(p => p.Type.Equals(ParameterType.HttpHeader)
                          && p.Name.Equals("Authorization", StringComparison.OrdinalIgnoreCase)))
            {
                request.AddParameter("Authorization", _header, ParameterType.HttpHeader);
            }
        }
    }

}

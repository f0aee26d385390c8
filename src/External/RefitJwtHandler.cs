/*
 * Forwards the caller's bearer token to outgoing HTTP calls. The handler reads the current
 * request's Authorization header through the context accessor and sets it on each request it
 * passes down the chain.
 */
using Microsoft.AspNetCore.Http;
using System.Net.Http.Headers;

namespace DordeTro.External
{
    public class RefitJwtHandler : DelegatingHandler
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public RefitJwtHandler(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Null when no HTTP context exists, and empty when the header is missing, so both
            // cases skip the header below.
            var token = _httpContextAccessor.HttpContext?.Request.Headers["Authorization"].ToString().Replace("Bearer ", "");
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            // The request is still sent when no token was found, just without authorization.
            return await base.SendAsync(request, cancellationToken);
        }
    }
}

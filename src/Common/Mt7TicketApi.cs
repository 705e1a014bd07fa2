/*
 * Calls the ticket web service over HTTP with basic authentication built from the credential given
 * at construction. Each request gets a new REST client pointed at the base URL, so no connection
 * state is kept between calls. CheckAccess is synchronous and returns the parsed reply or throws.
 * The Async methods return at once and report through their matching event, passing a parsed
 * object only for an HTTP 200 reply and null otherwise, together with any error the response
 * carried. Handlers must be attached before the call, because a reply that arrives with no
 * subscriber is dropped.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using RestSharp;
using RestSharp.Authenticators;
using System;

namespace TicketVerification.Common
{
    public class Mt7TicketApi
    {
        private string BaseUrl;
        private readonly string _userName;
        private readonly string _secretKey;
        public event Action<Ticket, Exception> VerifyCompleted;
        public event Action<Ticket, Exception> GetTicketCompleted;
        public event Action<TicketsResult, Exception> GetTicketsCompleted;
        public event Action<AccessResponse, Exception> CheckAsyncCompleted;

        /// <summary>
        /// The user and key are read once here, so later changes to the stored credential do not
        /// reach an existing instance.
        /// </summary>
        public Mt7TicketApi(string url, Mt7Credential credential)
        {
            BaseUrl = url;
            _userName = credential.getUser();
            _secretKey = credential.getSecretKey();

        }

        /// <summary>
        /// Throws ApplicationException only for failures recorded in ErrorException. An HTTP error
        /// status without such an exception returns Data, which may be null.
        /// </summary>
        public T Execute<T>(RestRequest request) where T : new()
        {
            var client = new RestClient();
            client.BaseUrl = new Uri(BaseUrl);
            client.Authenticator = new HttpBasicAuthenticator(_userName, _secretKey);
            // Fills an {AccountSid} placeholder in the resource path if one exists; none of the
            // resources built in this class contain one.
            request.AddParameter("AccountSid", _userName, ParameterType.UrlSegment);

            IRestResponse<T> response = client.Execute<T>(request);
            if (response.ErrorException != null)
            {
                var message = "Error retrieving response.  Check inner details for more info.";
                throw new System.ApplicationException(message, response.ErrorException);
            }
            return response.Data;
        }

        /// <summary>
        /// Uses the same client setup as Execute, but the reply goes to callback instead of being
        /// returned. The returned handle can be used to abort the request.
        /// </summary>
        public RestSharp.RestRequestAsyncHandle ExecuteAsync<T>(RestSharp.RestRequest request, Action<RestSharp.IRestResponse<T>> callback) where T : new()
        {
            var client = new RestClient();
            client.BaseUrl = new Uri(BaseUrl);
            client.Authenticator = new HttpBasicAuthenticator(_userName, _secretKey);
            request.AddParameter("AccountSid", _userName, ParameterType.UrlSegment);


            return client.ExecuteAsync(request, callback);
        }

        public AccessResponse CheckAccess()
        {
            var request = new RestRequest();
            request.Resource = "ticket/check-access";
            // RootElement makes the deserializer read the reply from its Response element.
            request.RootElement = "Response";
            return Execute<AccessResponse>(request);
        }

        public void CheckAccessAsync()
        {
            var request = new RestRequest();
            request.Resource = "ticket/check-access";
            request.RootElement = "Response";
            this.ExecuteAsync<AccessResponse>(request, response =>
            {
                // Nothing happens when no handler is attached.
                if(CheckAsyncCompleted != null)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        CheckAsyncCompleted(response.Data, response.ErrorException);
                    }
                    else
                        CheckAsyncCompleted(null, response.ErrorException);
                }

            });
        }

        public void VerifyAsync(string code, int gate)
        {
            
            var request = new RestRequest();
            // Code and gate become path segments, e.g. code 15-42-AB at gate 3 gives
            // ticket/verify/15-42-AB/3.
            request.Resource = "ticket/verify/" + code + "/" + gate;
            request.RequestFormat = DataFormat.Json;

            this.ExecuteAsync<Ticket>(request, response =>
            {
                if(VerifyCompleted != null)
                {
                    // Any non-200 status yields null data. ErrorException is then often null, and
                    // TicketActivity reads that as ticket not found rather than as a connection
                    // problem.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // A 200 reply whose body could not be mapped to a Ticket is reported as
                        // null, the same as a failed request.
                        if (response.Data == null)
                        {
                            VerifyCompleted(null, response.ErrorException);
                            return;
                        }
                        VerifyCompleted(response.Data, response.ErrorException);
                    }
                    else
                        VerifyCompleted(null, response.ErrorException);
                }
            });
        }

        public void GetTicketAsync(string number, int gate)
        {

            var request = new RestRequest();
            // This is a read-only lookup by ticket number at the given gate. TicketActivity later
            // consumes the ticket through VerifyAsync.
            request.Resource = "ticket/get/" + number + "/" + gate;
            request.RequestFormat = DataFormat.Json;

            this.ExecuteAsync<Ticket>(request, response =>
            {
                if (GetTicketCompleted != null)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        if (response.Data == null)
                        {
                            GetTicketCompleted(null, response.ErrorException);
                            return;
                        }
                        GetTicketCompleted(response.Data, response.ErrorException);
                    }
                    else
                        GetTicketCompleted(null, response.ErrorException);
                }
            });
        }

        public void GetTicketsAsync(int gate, int limit, int offset)
        {

            var request = new RestRequest();
            // Example: gate 3, limit 20 and offset 40 give ticket/get-tickets/3/20/40.
            request.Resource = "ticket/get-tickets/" + gate + "/" + limit + "/" + offset;
            request.RequestFormat = DataFormat.Json;

            this.ExecuteAsync<TicketsResult>(request, response =>
            {
                if (GetTicketsCompleted != null)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        if (response.Data == null)
                        {
                            GetTicketsCompleted(null, response.ErrorException);
                            return;
                        }
                        GetTicketsCompleted(response.Data, response.ErrorException);
                    }
                    else
                        GetTicketsCompleted(null, response.ErrorException);
                }
            });
        }
    }
}

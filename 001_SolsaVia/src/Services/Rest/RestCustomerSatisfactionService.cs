/*
 * Sends customer satisfaction survey calls to the shared client's cust-satisfaction/ path: it
 * fetches questions for a club and score, logs a single answer and completes a survey. Each call
 * sets the authorization header first and routes send failures through WrapIfNetworkException.
 * GetQuestions and LogAnswer read the body through GetResult, while CompleteAnswer reports only
 * the HTTP status.
 */
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Security;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SolsaVia.Core;

namespace SolsaVia.Services.Rest
{
    public class RestCustomerSatisfactionService : RestService, ICustomerSatisfactionService
    {
        public RestCustomerSatisfactionService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext, IDictionary<string, string> config)
            : base(securityManager, securityContext, appContext, config)
        {
            Client.BaseAddress = new Uri(Client.BaseAddress, "cust-satisfaction/");
            // Every request from this client asks for JSON through the Accept header.
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Returns true for a 2xx status without reading the body. A null cancellationToken becomes
        /// CancellationToken.None through GetValueOrDefault.
        /// </summary>
        public async Task<bool> CompleteAnswer(CompleteSurveyRequest request, CancellationToken? cancellationToken)
        {
            string json = JsonConvert.SerializeObject(request);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;

            try
            {
                response = await PostJsonContent("complete-survey/", json, cancellationToken.GetValueOrDefault());
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                return response.IsSuccessStatusCode;
            }
        }

        public async Task<QuestionResponse> GetQuestions(int? clubId, int scoreId, CancellationToken? cancellationToken)
        {
            // A null clubId interpolates as an empty string, so clubId null with scoreId 7
            // requests get-questions?clubId=&scoreId=7.
            string parameters = $"clubId={clubId}";

            parameters += $"&scoreId={scoreId}";

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;

            try
            {
                response = await Client.GetAsync($"get-questions?{parameters}", cancellationToken.GetValueOrDefault());
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);
                return result.ToObject<QuestionResponse>();
            }
        }

        public async Task<bool> LogAnswer(CustomerSatisfactionRequest request, CancellationToken? cancellationToken)
        {
            // Overwrites the caller's PresentedAtUTC with the current UTC time before serializing,
            // so any value the caller set is replaced on the same object.
            request.PresentedAtUTC = DateTime.UtcNow;
            string json = JsonConvert.SerializeObject(request);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;

            try
            {
                response = await PostJsonContent("log-answer/", json, cancellationToken.GetValueOrDefault());
            }
            catch (Exception e)
            {
                throw WrapIfNetworkException(e);
            }

            using (response)
            {
                var result = await GetResult(response);
                // Success is read from the Answer object nested in the result.
                var responseObject = result["Answer"]?.ToObject<AnswerSatisfactionResponse>();
                return responseObject.Success;
            }
        }
    }
}

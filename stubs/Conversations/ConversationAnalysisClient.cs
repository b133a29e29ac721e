// Stand-in for Azure.AI.Language.Conversations, which is not served here: the client members the project calls,
// sending the real request through Azure.Core's pipeline.
using System;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.Core.Pipeline;

namespace Azure.AI.Language.Conversations
{
    /// <summary>
    /// Client of the conversational language understanding service.
    /// </summary>
    public class ConversationAnalysisClient
    {
        const string _apiVersion = "2023-04-01";

        readonly Uri _endpoint;
        readonly HttpPipeline _pipeline;

        class ConversationsClientOptions : ClientOptions
        {
        }

        /// <summary>
        /// Puts the key in the Ocp-Apim-Subscription-Key header of each request.
        /// </summary>
        class KeyCredentialPolicy : HttpPipelineSynchronousPolicy
        {
            readonly AzureKeyCredential _credential;

            public KeyCredentialPolicy(AzureKeyCredential credential)
            {
                _credential = credential;
            }

            public override void OnSendingRequest(HttpMessage message)
            {
                message.Request.Headers.SetValue("Ocp-Apim-Subscription-Key", _credential.Key);
            }
        }

        public ConversationAnalysisClient(Uri endpoint, AzureKeyCredential credential)
        {
            _endpoint = endpoint;
            _pipeline = HttpPipelineBuilder.Build(new ConversationsClientOptions(), new KeyCredentialPolicy(credential));
        }

        /// <summary>
        /// Posts the analysis request; an error status throws RequestFailedException.
        /// </summary>
        public async Task<Response> AnalyzeConversationAsync(RequestContent content)
        {
            Request request = _pipeline.CreateRequest();
            request.Method = RequestMethod.Post;
            var uri = new RequestUriBuilder();
            uri.Reset(_endpoint);
            uri.AppendPath("/language/:analyze-conversations", false);
            uri.AppendQuery("api-version", _apiVersion, true);
            request.Uri = uri;
            request.Headers.Add("Content-Type", "application/json");
            request.Content = content;

            Response response = await _pipeline.SendRequestAsync(request, CancellationToken.None).ConfigureAwait(false);
            if (response.IsError)
            {
                throw new RequestFailedException(response);
            }
            return response;
        }
    }
}

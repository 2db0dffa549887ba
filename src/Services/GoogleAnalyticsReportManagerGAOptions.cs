/*
 * Carries two settable strings, AuthFile and PropertyId, with no defaults or checks, so either
 * stays null until assigned.
 */
using Google.Analytics.Data.V1Beta;
using Google.Api.Gax;
using Google.Api.Gax.Grpc;
using Google.Protobuf;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Grpc.Core;

namespace SolreBex.Services {
    public class GoogleAnalyticsReportManagerGAOptions {

        public string AuthFile { get; set; }
        public string PropertyId { get; set; }

    }
    
}

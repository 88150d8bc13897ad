/*
 * Turns raw JSON action arguments into a validated simulation request and defines the preview and
 * result shapes exchanged with the host runner. Parse checks the argument shape in a fixed order:
 * object kind, unknown names, duplicates, then the mode type and value. It reports the first
 * failure as a parse result carrying both a message and a structured validation error. The preview
 * type exposes an authorization target that excludes its token fields. It accepts its confirmation
 * token, expiry and execution envelope only through the authorization interface.
 */
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace AquaTwinAPI.Domain.Model
{
    public sealed class ModelSimulationActionRequest
    {
        /// <summary>
        /// Kept out of JSON so the request shape serializes as just the mode.
        /// </summary>
        [JsonIgnore]
        public CancellationToken CancellationToken { get; init; }

        /// <summary>
        /// Ordinal comparison makes "Mode" or "MODE" an unknown argument rather than an alias.
        /// </summary>
        private static readonly IReadOnlySet<string> AllowedProperties=new HashSet<string>(new[]{"mode"},StringComparer.Ordinal);
        internal static ModelSimulationActionRequestParseResult Parse(JsonElement arguments,CancellationToken cancellationToken=default)
        {
            // Arrays, strings and null are rejected before any property is read.
            if(arguments.ValueKind!=JsonValueKind.Object)
                return ModelSimulationActionRequestParseResult.Invalid("Model simulation arguments must be a JSON object.",ArgumentReader.WrongType("arguments","JSON object",arguments));
            var seen=new HashSet<string>(StringComparer.Ordinal);
            // The names are scanned first because JsonElement keeps repeated property names. An
            // unknown name is reported before a duplicate, so {"x":1,"x":2} fails as unknown.
            // {"mode":"2d","mode":"standard"} fails as a duplicate instead of silently taking one
            // value.
            foreach(var property in arguments.EnumerateObject())
            {
                if(!AllowedProperties.Contains(property.Name))
                    return ModelSimulationActionRequestParseResult.Invalid($"Unknown model simulation argument '{property.Name}'.",new ArgumentValidationError{Code="unknown",Path=ArgumentReader.PropertyPath("arguments",property.Name),Expected="mode",Actual=JsonSerializer.Serialize(property.Name),Message=$"Unknown model simulation argument '{property.Name}'.",Hint="Use the selected capability's argumentSchema for accepted property names."});
                if(!seen.Add(property.Name))
                    return ModelSimulationActionRequestParseResult.Invalid($"Duplicate model simulation argument '{property.Name}'.",new ArgumentValidationError{Code="duplicate",Path=ArgumentReader.PropertyPath("arguments",property.Name),Expected="one property with this name",Actual="duplicate property",Message=$"Duplicate model simulation argument '{property.Name}'.",Hint="Remove the duplicate property."});
            }
            // An absent mode falls back to the standard run.
            string mode="standard";
            if(arguments.TryGetProperty("mode",out var modeValue))
            {
                if(modeValue.ValueKind!=JsonValueKind.String) return ModelSimulationActionRequestParseResult.Invalid("mode must be a string.",ArgumentReader.WrongType("arguments.mode","string",modeValue));
                // Normalization trims and lowercases invariantly, so "  2D\t" becomes "2d".
                // GetString cannot return null for a string token, and the empty-string fallback
                // only keeps the type non-null.
                mode=modeValue.GetString()?.Trim().ToLowerInvariant()??string.Empty;
            }
            // The reported Actual value is the normalized text, not the raw input. An empty or
            // whitespace-only string arrives here as "" and fails.
            if(mode is not ("standard" or "2d")) return ModelSimulationActionRequestParseResult.Invalid("mode must be 'standard' or '2d'.",new ArgumentValidationError{Code="invalidValue",Path="arguments.mode",Expected="standard or 2d after Trim/invariant lowercasing",Actual=JsonSerializer.Serialize(mode),Message="mode must be 'standard' or '2d'."});
            return ModelSimulationActionRequestParseResult.Valid(new ModelSimulationActionRequest{Mode=mode,CancellationToken=cancellationToken});
        }

        public string Mode { get; init; }="standard";
    }

    /// <summary>
    /// Both factories set a request; an invalid result carries a fresh default request rather than
    /// null.
    /// </summary>
    internal sealed class ModelSimulationActionRequestParseResult
    {
        private ModelSimulationActionRequestParseResult(bool isValid,ModelSimulationActionRequest? request,string errorMessage,ArgumentValidationError? validation=null){IsValid=isValid;Request=request;ErrorMessage=errorMessage;Validation=validation;}
        public bool IsValid{get;} public ModelSimulationActionRequest? Request{get;} public string ErrorMessage{get;} public ArgumentValidationError? Validation{get;}
        public static ModelSimulationActionRequestParseResult Valid(ModelSimulationActionRequest request)=>new(true,request,string.Empty);
        public static ModelSimulationActionRequestParseResult Invalid(string message,ArgumentValidationError? validation=null)=>new(false,new ModelSimulationActionRequest(),message,validation);
    }

    /// <summary>
    /// Describes the pending run for the approval step. Descriptive properties are init-only, while
    /// the token, expiry and envelope are filled after construction.
    /// </summary>
    public sealed class ModelSimulationActionPreview : IExecutionAuthorizationTarget
    {
        public string HostKind { get; init; } = "arcgis";
        public string Domain { get; init; } = string.Empty;
        public string ActiveScenario { get; init; } = string.Empty;
        public string Mode { get; init; } = string.Empty;
        public string TwoDModelName { get; init; } = string.Empty;
        public string[] SideEffects { get; init; } = Array.Empty<string>();
        public bool OpensDialog { get; init; }
        public bool DirectRunAvailable { get; init; } = true;
        public string ConfirmationToken { get; set; } = string.Empty;
        public DateTimeOffset ExpiresAt { get; set; }
        public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }

        /// <summary>
        /// The authorization target covers only the descriptive fields, so the confirmation token,
        /// expiry and envelope do not feed into what is being authorized.
        /// </summary>
        object IExecutionAuthorizationTarget.GetAuthorizationTarget()=> new {hostKind=HostKind,domain=Domain,activeScenario=ActiveScenario,mode=Mode,twoDModelName=TwoDModelName,sideEffects=SideEffects,opensDialog=OpensDialog,directRunAvailable=DirectRunAvailable};
        void IExecutionAuthorizationTarget.SetExecutionAuthorization(ExecutionPreviewEnvelope executionPreview,string confirmationToken,DateTimeOffset expiresAt){ExecutionPreview=executionPreview;ConfirmationToken=confirmationToken;ExpiresAt=expiresAt;}
    }

    /// <summary>
    /// Plain outcome data copied from the runner; output files default to an empty list.
    /// </summary>
    public sealed class ModelSimulationActionResult
    {
        public bool Completed { get; init; }
        public string Domain { get; init; } = string.Empty;
        public string ActiveScenario { get; init; } = string.Empty;
        public string Mode { get; init; } = string.Empty;
        public string TwoDModelName { get; init; } = string.Empty;
        public IReadOnlyList<string> OutputFiles { get; init; } = Array.Empty<string>();
    }
}

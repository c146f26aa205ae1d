/*
 * Sends a gateway request with the session headers and a timeout, and always returns a response
 * object instead of throwing. A success status with a body that deserializes gives IsSuccess true.
 * Any other outcome, including exceptions, gives IsSuccess false with an error message taken from
 * the body or a generic one.
 */
using System.Text;
using Newtonsoft.Json;
using MelneDor.Common.Applications.Services;
using SeltaVo.Localization;

namespace SeltaVo.Service;

  public class GatewayRequestExecutor : IGatewayRequestExecutor
  {
      private readonly SessionContextProvider _sessionContextProvider;

      public GatewayRequestExecutor(SessionContextProvider sessionContextProvider)
      {
          _sessionContextProvider = sessionContextProvider;
      }

      /// <summary>
      /// Matches two error shapes: a top-level errors list, or errors nested under each entry of a
      /// data list.
      /// </summary>
      private class ErrorResponseBody
      {
          [JsonProperty("errors")]
          public List<ErrorDetail>? Errors { get; set; }

          [JsonProperty("data")]
          public List<ErrorDataEntry>? Data { get; set; }

          /// <summary>
          /// The top-level errors are used first. Otherwise the first data entry's first error is
          /// used, so in {"data":[{"errors":[{"message":"X"}]}]} the message is "X".
          /// </summary>
          public string? FirstErrorMessage
              => Errors?.FirstOrDefault()?.Message
                 ?? Data?.FirstOrDefault()?.FirstErrorMessage;
      }

      private class ErrorDataEntry
      {
          [JsonProperty("errors")]
          public List<ErrorDetail>? Errors { get; set; }

          public string? FirstErrorMessage => Errors?.FirstOrDefault()?.Message;
      }

      private class ErrorDetail
      {
          [JsonProperty("message")]
          public string? Message { get; set; }
      }

      public async Task<T> SendAsync<T>(GatewayRequest request, CancellationToken cancellationToken) where T : GatewayResponse, new()
  {
      try
      {
         
      // The auth context is read on every send, so each request uses the session token current at
      // that moment.
      var context = _sessionContextProvider.AuthContext.RestApiParams;
      var url = request.BuildUrl(context.BaseApiAddress);

      using var requestMessage = new HttpRequestMessage(request.Method, url);
      requestMessage.Headers.Add("X-Vault-Session", context.SecurityToken);
      requestMessage.Headers.Add("X-Vault-Endpoint", context.XVaultEndPoint);

      var serializedBody = request.SerializedBody;
      if (serializedBody != null)
          requestMessage.Content = new StringContent(serializedBody, Encoding.UTF8, "application/json");

      // The linked source cancels when the caller cancels or when the request's timeout runs out,
      // whichever happens first.
      using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
      cts.CancelAfter(request.Timeout);

      using var response = await HttpClientInstanceAuto.Instance.SendAsync(requestMessage, cts.Token);

          // The body is read before the status is checked, so a failed response can still supply
          // an error message.
          var body = await response.Content.ReadAsStringAsync(cts.Token);

          if (response.IsSuccessStatusCode)
          {
              var result = JsonConvert.DeserializeObject<T>(body);
              // A success status whose body deserializes to null, such as the literal null, is
              // treated as a failure.
              if (result != null)
              {
                  result.IsSuccess = true;
                  return result;
              }
          }

          return new T
          {
              IsSuccess = false,
              ErrorMessage = ExtractErrorMessage(body)
          };
        }
        catch
        {
            // Every exception, including cancellation and timeout, becomes a failed response with
            // the generic message.
            return new T
            {
                IsSuccess = false,
                ErrorMessage = TabletMessageManager.ErrorOccurredMessage
            };
        }
  }

      private static string ExtractErrorMessage(string body)
      {
          try
          {
              // A body that is not valid JSON throws here and is turned into the generic message.
              var errorBody = JsonConvert.DeserializeObject<ErrorResponseBody>(body);
              return errorBody?.FirstErrorMessage ?? TabletMessageManager.ErrorOccurredMessage;
          }
          catch
          {
              return TabletMessageManager.ErrorOccurredMessage;
          }
      }

  }

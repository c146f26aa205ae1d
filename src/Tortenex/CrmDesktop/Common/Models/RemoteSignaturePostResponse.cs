using Newtonsoft.Json;
namespace Tortenex.CrmDesktop.Common.Models;
/// <summary>
/// RemoteSignaturePostResponse.
/// </summary>
public class RemoteSignaturePostResponse
{
    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    [JsonProperty("status")]
    public string? Status { get; set; }

    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    [JsonProperty("data")]
    public RemoteSignaturePostResponseData? Data { get; set; }
}

/// <summary>
/// RemoteSignaturePostResponseData.
/// </summary>
public class RemoteSignaturePostResponseData
{
    /// <summary>
    /// Gets or sets the transaction object.
    /// </summary>
    [JsonProperty("transactionObject")]
    public RemoteSignaturePostResponseTransactionObject? TransactionObject { get; set; }

    /// <summary>
    /// Gets or sets the type of the signin.
    /// </summary>
    [JsonProperty("signinType")]
    public string? SigninType { get; set; }

    /// <summary>
    /// Gets or sets the signin identifier.
    /// </summary>
    [JsonProperty("signinId")]
    public string? SigninId { get; set; }

    /// <summary>
    /// Gets or sets the target account.
    /// </summary>
    [JsonProperty("targetAccount")]
    public RemoteSignaturePostResponseTargetAccount? TargetAccount { get; set; }
}

/// <summary>
/// AsyncSignaturePostResponse.
/// </summary>
public class AsyncSignaturePostResponse
{
    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    [JsonProperty("status")]
    public string? Status { get; set; }

    /// <summary>
    /// Gets or sets the status code.
    /// </summary>
    [JsonProperty("statusCode")]
    public string? StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the status code int.
    /// </summary>
    [JsonProperty("statusCodeInt")]
    public string? StatusCodeInt { get; set; }

    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    [JsonProperty("data")]
    public AsyncSignaturePostResponseData? Data { get; set; }
}

/// <summary>
/// AsyncSignaturePostResponseData
/// </summary>
public class AsyncSignaturePostResponseData
{
    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    [JsonProperty("status")]
    public string? Status { get; set; }

    /// <summary>
    /// Gets or sets the signin id.
    /// </summary>
    [JsonProperty("signinId")]
    public string? SigninId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is async.
    /// </summary>
    [JsonProperty("async")]
    public bool IsAsync { get; set; }
}

/// <summary>
/// RemoteSignaturePostResponseTransactionObject
/// </summary>
public class RemoteSignaturePostResponseTransactionObject
{
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    [JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the platform identifier.
    /// </summary>
    [JsonProperty("platformId")]
    public string? PlatformId { get; set; }

    /// <summary>
    /// Gets or sets the platform mobile id.
    /// </summary>
    [JsonProperty("platformMobileId")]
    public string? PlatformMobileId { get; set; }
}

/// <summary>
/// RemoteSignaturePostResponseTargetAccount
/// </summary>
public class RemoteSignaturePostResponseTargetAccount
{
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    [JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the platform identifier.
    /// </summary>
    [JsonProperty("platformId")]
    public string? PlatformId { get; set; }

    /// <summary>
    /// Gets or sets the platform mobile id.
    /// </summary>
    [JsonProperty("platformMobileId")]
    public string? PlatformMobileId { get; set; }
}

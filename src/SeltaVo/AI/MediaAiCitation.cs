using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.AI;

/// <summary>
/// Citation result from a MediaAi search
/// </summary>
public class MediaAiCitation
{
    /// <summary>
    /// Citation id
    /// </summary>
    public string? Id { get; }
    /// <summary>
    /// Object type
    /// </summary>
    public string? ObjectType { get; }
    /// <summary>
    /// Document Type
    /// </summary>
    public string? DocumentType { get; }
    /// <summary>
    /// Id of the referenced object
    /// </summary>
    public string? ObjectId { get; }
    /// <summary>
    /// Display name
    /// </summary>
    public string? Name { get; }
    /// <summary>
    /// Url
    /// </summary>
    public string? Url { get; }

    /// <summary>
    /// The id and name are kept exactly as given, and the url is kept even when it is not an
    /// absolute uri.
    /// </summary>
    public MediaAiCitation(string? id, string? name, string? url)
    {
        Id = id;
        Name = name;
        Url = url;

        // parse out object type, doc type, and id
        if (url.IsSomething(true) && Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            // expect segments of /<objecttype>/<doctype>/<objectid>; the last segment is the id, extra segments are ignored
            if (uri.Segments.Length >= 3)
            {
                // Segments keep their trailing slash, so each one is trimmed. For example, in
                // /account/brochure/123, Segments are "/", "account/", "brochure/" and "123",
                // which gives the object type account, the document type brochure and the object
                // id 123.
                ObjectType = uri.Segments[1].Trim('/');
                // With only three segments, as in /account/123, the document type stays null while
                // the object type and id are still set.
                ObjectId = uri.Segments[^1].Trim('/');
                if (uri.Segments.Length >= 4)
                {
                    DocumentType = uri.Segments[2].Trim('/');
                }
            }
        }
    }
}

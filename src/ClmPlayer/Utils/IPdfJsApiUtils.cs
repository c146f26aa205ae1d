/*
 * Recognises PDF.js API request strings and handles them; clicks are allowed by default.
 */
namespace ClmPlayer.Utils;

public interface IPdfJsApiUtils
{
    bool IsPdfJsApiRequest(string request);
    void HandleRequest(string request, bool isClickAllowed = true);
}

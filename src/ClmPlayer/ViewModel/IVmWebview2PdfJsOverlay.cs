/*
 * Runs script in a PDF.js overlay, returning the result as an object.
 */
using System.Threading.Tasks;

namespace ClmPlayer.ViewModel;

public interface IVmWebview2PdfJsOverlay
{
    Task<object> ExecuteScriptAsync(string script);
}

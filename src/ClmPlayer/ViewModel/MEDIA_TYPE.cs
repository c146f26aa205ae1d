/*
 * Media kinds; Unknown is 0, so an unset value reads Unknown.
 */
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.ViewModel;

public enum MEDIA_TYPE
{
    Unknown,
    Image,
    Pdf,
    PdfJS,
    Html,
    Video
}

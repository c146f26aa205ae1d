/*
 * Turns a media type into the label shown to users, and assigns a value to a target only when the
 * value's runtime type matches exactly.
 */
using System;

namespace Tortenex.CrmDesktop.Common.Features;

public static class CrmConvert
{
    public static string FromMediaTypeToDisplay(MediaType mediaType)
    {
        string result = null;
        switch (mediaType)
        {
            case MediaType.Html:
                result = "Web Slide";
                break;

            // Invalid falls through to the same label as Img.
            case MediaType.Invalid:
            case MediaType.Img:
                result = "Presentation Slide";
                break;

            case MediaType.Pdf:
                result = "PDF Slide";
                break;

            case MediaType.pptx:
                result = "PPT Slide";
                break;

            case MediaType.Video:
                result = "Video Slide";
                break;

            case MediaType.WebsitePresentation:
                result = "Website";
                break;
        }

        // Any media type not listed above returns null.
        return result;
    }

    public static void SetOrThrow<T>(ref T target, object input, string errorMessage = null)
    {
        // The match is exact: a subclass of T, or a null input, fails the test and throws.
        if (input?.GetType() == typeof(T))
        {
            target = (T)input;
        }
        else
        {
            throw new Exception(errorMessage);
        }
    }
}

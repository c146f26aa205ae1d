/*
 * Checks how ContentNameProvider forms stored file names from an id and a MIME type.
 */
using SeltaVo.Service;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo;

// Downloaded content is stored under names built from its id and MIME type.
public class ContentNameProviderTests
{
    private readonly ContentNameProvider _names = new ContentNameProvider(null);

    [Fact]
    public void Extension_comes_from_the_fixed_table_else_the_mime_library()
    {
        Assert.Equal("content_a1.jpg", _names.GetContentName("a1", "image/jpeg"));
        Assert.Equal("content_a1.pdf", _names.GetContentName("a1", "application/pdf"));
        Assert.Equal(".png", _names.GetContentExtension("image/x-png"));
        // A MIME type that no table or library knows yields an empty extension rather than a
        // guess.
        Assert.Equal(string.Empty, _names.GetContentExtension("application/x-no-such-type"));
    }

    [Fact]
    public void A_name_that_already_ends_in_the_extension_keeps_it_once()
    {
        Assert.Equal("content_a.jpg", _names.GetContentName("a.jpg", "image/jpeg"));
        // The existing ".PNG" is taken as the image/png extension even though the case differs, so
        // nothing more is appended.
        Assert.Equal("Photo.PNG", _names.GetImageContentName("Photo.PNG", "image/png"));
        Assert.Equal("Photo", _names.GetImageContentName("Photo", "application/x-no-such-type"));
    }
}

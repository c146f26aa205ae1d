/*
 * Checks the secure password holder and, separately, the per-territory account view-count cache.
 * The password tests build their input with new string so that wiping it in place cannot alter an
 * interned literal shared elsewhere in the process.
 */
using SeltaVo.Auth;
using SeltaVo.Cache;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// The password holder that sign-in passes around: the plain text handed in is wiped, the content survives
    /// cloning and cleanup of the original, and comparisons answer on content.
    /// </summary>
    public class SecureStringTests
    {
        [Fact]
        public void Wipes_the_plain_text_and_keeps_the_content()
        {
            var typed = new string("s3cret!".ToCharArray());
            var secured = new CreateTortenexSecureString().ToCreate(typed);

            // Seven NUL characters: the input's own buffer was overwritten, while the secured
            // value still holds s3cret!.
            Assert.Equal(new string('\0', 7), typed);
            Assert.Equal("s3cret!", secured.GetContent());
            Assert.Equal(7, secured.GetLength());

            var copy = secured.Clone();
            secured.Cleanup();
            Assert.True(secured.IsEmptyContent);
            Assert.Null(secured.GetContent());
            Assert.True(copy.IsSameContent(new string("s3cret!".ToCharArray()).ConvertToTortenexSecureString()));
            // Comparing with the cleaned-up original gives false, so an emptied value matches
            // nothing that has content.
            Assert.False(copy.IsSameContent(secured));
        }

        [Fact]
        public void Keeps_the_plain_text_when_asked_not_to_destroy_it()
        {
            var typed = new string("pw".ToCharArray());
            var secured = typed.ConvertToTortenexSecureString(destroy: false);
            Assert.Equal("pw", typed);
            Assert.False(secured.IsEmptyContent);
        }

        [Fact]
        public void View_counts_skip_blank_view_ids_and_are_kept_per_territory()
        {
            var cache = new AccountViewCountCache();
            // A whitespace-only view id is not stored at all.
            cache.SetViewCount("T1", "  ", 4);
            cache.SetViewCount("T1", "v1", 3);
            cache.SetViewCount("T2", "v1", 9);

            Assert.False(cache.ContainsKey("T1", "  "));
            Assert.Equal(3, cache.GetViewCount("T1", "v1"));
            Assert.Equal(9, cache.GetViewCount("T2", "v1"));
            cache.Clear();
            Assert.True(cache.IsEmpty);
        }
    }
}

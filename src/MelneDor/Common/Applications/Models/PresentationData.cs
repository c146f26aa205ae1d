/*
 * Extends SObject with a favorite flag and a last-opened value kept as a string.
 */
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Models
{
    public class PresentationData : SObject {
        public bool IsFavorite { get; set; }
        public string LastOpened { get; set; }
    }
}

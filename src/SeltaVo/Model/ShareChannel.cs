/*
 * Sharing channels, each tied by DescriptionEnumValue to a text value; the last two members carry
 * the same Remote_Meeting description.
 */
using Tortenex.CrmDesktop.Common.Extensions;
namespace SeltaVo.Model
{ 
    public enum ShareChannel
    {
        [DescriptionEnumValue("Face_to_face")]
        face_to_face__v,
        [DescriptionEnumValue("Remote_CLM")]
        remote_clm__v,
        [DescriptionEnumValue("Remote_Meeting")]
        remote_meeting__v,
        [DescriptionEnumValue("Remote_Meeting")]
        ms_teams_meeting__v,
    };
}

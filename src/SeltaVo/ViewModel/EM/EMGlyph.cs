/*
 * Pairs a glyph code with a colour category and turns each into a display string. ColorHex gives a
 * hex colour string for each Color, and GlyphCode gives a one-character string for each Code.
 * Ready-made static instances combine the two for event statuses and formats. The struct is
 * immutable, and both strings are worked out again on each property read.
 */
using SeltaVo.Localization;

namespace SeltaVo.ViewModel.EM
{
    public struct EMGlyph
    {
        #region Public

        public enum Code
        {
            CheckMark,
            Edit,
            Error,
            Recent,
            Video,
            Person,
        }

        public enum Color
        {
            Requested,
            PendingApproval,
            Approved,
            Rejected,
            Closed,
            EventFormat,
        }

        /// <summary>
        /// Several instances share a half: Approved and Closed both use CheckMark and differ only
        /// in colour; Rejected and PendingAction share Error; Webinar and InPerson share the
        /// EventFormat colour.
        /// </summary>
        public static readonly EMGlyph Approved = new EMGlyph(Code.CheckMark, Color.Approved);
        public static readonly EMGlyph Closed = new EMGlyph(Code.CheckMark, Color.Closed);
        public static readonly EMGlyph Requested = new EMGlyph(Code.Edit, Color.Requested);
        public static readonly EMGlyph Rejected = new EMGlyph(Code.Error, Color.Rejected);
        public static readonly EMGlyph Webinar = new EMGlyph(Code.Video, Color.EventFormat);
        public static readonly EMGlyph PendingApproval = new EMGlyph(Code.Recent, Color.PendingApproval);
        public static readonly EMGlyph PendingAction = new EMGlyph(Code.Error, Color.Requested);
        public static readonly EMGlyph InPerson = new EMGlyph(Code.Person, Color.EventFormat);

        public Code CodeValue { get; }
        public Color ColorValue { get; }

        /// <summary>
        /// Any code and colour may be combined; the static instances are not the only valid pairs.
        /// </summary>
        public EMGlyph(Code code, Color color)
        {
            this.CodeValue = code;
            this.ColorValue = color;
        }

        public string ColorHex
        {
            get
            {
                return getColorHex();
            }
        }

        public string GlyphCode
        {
            get
            {
                return getGlyphCode();
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Any value outside the named members, such as an integer cast to Color, falls back to
        /// "#000000".
        /// </summary>
        private string getColorHex()
        {
            switch (this.ColorValue)
            {
                case Color.Requested:
                    return "#0949AA";
                case Color.PendingApproval:
                    return "#8A4C04";
                case Color.Approved:
                    return "#3D893A";
                case Color.Rejected:
                    return "#B92421";
                case Color.Closed:
                    return "#676767";
                case Color.EventFormat:
                    return "#4D4D4E";
                default:
                    return "#000000";
            }
        }

        /// <summary>
        /// An unrecognised Code falls back to the same string returned for Edit.
        /// </summary>
        private string getGlyphCode()
        {
            switch (this.CodeValue)
            {
                case Code.CheckMark:
                    return "\uE73E";
                case Code.Edit:
                    return "\uE70F";
                case Code.Error:
                    return "\uE783";
                case Code.Recent:
                    return "\uE823";
                case Code.Video:
                    return "\uE714";
                case Code.Person:
                    return "\uE716";
                default:
                    return "\uE70F";
            }
        }
        #endregion
    }
}

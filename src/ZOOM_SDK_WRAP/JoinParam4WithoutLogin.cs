/*
 * Carries a meeting number, identity strings, tokens, a share-window handle and audio, video and
 * share flags as plain public fields, set once by a positional constructor and freely changeable
 * afterward.
 */
using System;
using System.Runtime.InteropServices;

namespace ZOOM_SDK_WRAP
{
    public class JoinParam4WithoutLogin
    {
        /// <summary>
        /// Each argument goes straight into its field with no validation, so null strings and a
        /// zero meeting number are stored as is. The bool flags sit at positions 10, 11, 12 and 14
        /// and share one type, so swapping two still compiles. Each flag is marked for one-byte
        /// boolean marshaling.
        /// </summary>
        public JoinParam4WithoutLogin(
            UInt64 meetingNumber_,
            string vanityID_,
            string userName_,
            string psw_,
            string app_privilege_token_,
            Int32 hDirectShareAppWnd_,
            string userZAK_,
            string customer_key_,
            string webinarToken_,
            [MarshalAs(UnmanagedType.U1)] bool isDirectShareDesktop_,
            [MarshalAs(UnmanagedType.U1)] bool isVideoOff_,
            [MarshalAs(UnmanagedType.U1)] bool isAudioOff_,
            string join_token_,
            [MarshalAs(UnmanagedType.U1)] bool isMyVoiceInMix_,
            string onbehalf_token_)
        {

            meetingNumber = meetingNumber_;
            vanityID = vanityID_;
            userName = userName_;
            psw = psw_;
            app_privilege_token = app_privilege_token_;
            hDirectShareAppWnd = hDirectShareAppWnd_;
            userZAK = userZAK_;
            customer_key = customer_key_;
            webinarToken = webinarToken_;
            isDirectShareDesktop = isDirectShareDesktop_;
            isVideoOff = isVideoOff_;
            isAudioOff = isAudioOff_;
            join_token = join_token_;
            isMyVoiceInMix = isMyVoiceInMix_;
            // The last parameter, onbehalf_token_, lands in onBehalfToken, the only field whose
            // name differs in case from its parameter.
            onBehalfToken = onbehalf_token_;
        }
        public UInt64 meetingNumber;
        public string vanityID;
        public string userName;
        public string psw;
        public string app_privilege_token;
        public Int32 hDirectShareAppWnd;
        public string userZAK;
        public string customer_key;
        public string webinarToken;
        public bool isDirectShareDesktop;
        public bool isVideoOff;
        public bool isAudioOff;
        public string join_token;
        public bool isMyVoiceInMix;

        public string onBehalfToken;
    }
}

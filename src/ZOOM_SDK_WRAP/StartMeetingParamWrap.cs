/*
 * Builds managed start-meeting parameters in three classes. One holder takes userZAK, a user name
 * and a user type, and another serves a normal user. StartParam carries a user type plus a
 * reference to each holder. Each constructor copies its arguments into public fields without
 * checks, and the two holders share several fields but take them in different orders.
 */
using System;
using System.Runtime.InteropServices;

namespace ZOOM_SDK_WRAP
{
    //marshalling between cs and cpp is not supported, so break the struct tree into more basic value type;
    public class StartParam4WithoutLogin
    {
        /// <summary>
        /// Flag order here is isDirectShareDesktop, isVideoOff, isAudioOff, isMyVoiceInMix, unlike
        /// StartParam4NormalUser, which takes video and audio first; all four are bool, so a mix-up
        /// compiles silently.
        /// </summary>
        public StartParam4WithoutLogin(string userZAK_, string userName_, ZoomUserType zoomuserType_, UInt64 meetingNumber_, string vanityID_, Int32 hDirectShareAppWnd_, string customer_key_,
             [MarshalAs(UnmanagedType.U1)] bool isDirectShareDesktop_, 
             [MarshalAs(UnmanagedType.U1)] bool isVideoOff_,
            [MarshalAs(UnmanagedType.U1)] bool isAudioOff_, 
            [MarshalAs(UnmanagedType.U1)] bool isMyVoiceInMix_)
        {
            userZAK = userZAK_;
            userName = userName_;
            zoomuserType = zoomuserType_;
            meetingNumber = meetingNumber_;
            vanityID = vanityID_;
            hDirectShareAppWnd = hDirectShareAppWnd_;
            customer_key = customer_key_;
            isDirectShareDesktop = isDirectShareDesktop_;
            isVideoOff = isVideoOff_;
            isAudioOff = isAudioOff_;
            isMyVoiceInMix = isMyVoiceInMix_;

        }

        public string userZAK;
        public string userName;
        public ZoomUserType zoomuserType;
        public UInt64 meetingNumber;
        public string vanityID;
        public Int32 hDirectShareAppWnd;
        public string customer_key;
        public bool isDirectShareDesktop;
        public bool isVideoOff;
        public bool isAudioOff;
        public bool isMyVoiceInMix;
        
    }

    public partial class StartParam4NormalUser
    {
        /// <summary>
        /// Flags come as isVideoOff, isAudioOff, isDirectShareDesktop, isMyVoiceInMix; each is
        /// marked for one-byte boolean marshaling.
        /// </summary>
        public StartParam4NormalUser(UInt64 meetingNumber_, string vanityID_, Int32 hDirectShareAppWnd_, string customer_key_,
             [MarshalAs(UnmanagedType.U1)] bool isVideoOff_,
             [MarshalAs(UnmanagedType.U1)] bool isAudioOff_,
            [MarshalAs(UnmanagedType.U1)] bool isDirectShareDesktop_, 
            [MarshalAs(UnmanagedType.U1)] bool isMyVoiceInMix_)
        {
            meetingNumber = meetingNumber_;
            vanityID = vanityID_;
            hDirectShareAppWnd = hDirectShareAppWnd_;
            customer_key = customer_key_;
            isVideoOff = isVideoOff_;
            isAudioOff = isAudioOff_;
            isDirectShareDesktop = isDirectShareDesktop_;
            isMyVoiceInMix = isMyVoiceInMix_;
        }

        //use UInt64 instead, provided in cpp sample, using UInt64 by default
        public UInt64 meetingNumber;
        public string vanityID;
        public Int32 hDirectShareAppWnd;
        public string customer_key;
        public bool isVideoOff;
        public bool isAudioOff;
        public bool isDirectShareDesktop;
        public bool isMyVoiceInMix;
    };

    public partial class StartParam
    {
        public StartParam(int userType_, StartParam4NormalUser normalUserParam_, StartParam4WithoutLogin withoutLoginStart_)
        {
            // The int is cast with no range check, so a value with no named SDKUserType member is
            // stored unchanged rather than rejected.
            userType = (SDKUserType)userType_;
            // Both holder references are stored as passed; either may be null, and nothing checks
            // that the one matching userType is present.
            normalUserParam = normalUserParam_;
            withoutLoginStart = withoutLoginStart_;
        }

        //indicate which one of the user types
        public SDKUserType userType;
        public StartParam4NormalUser normalUserParam;
        public StartParam4WithoutLogin withoutLoginStart;
    }
}

/*
 * Wraps a participant for display. The role is stored as a string and parsed on every read:
 * "host", matched without regard to case, gives Host, and any other value gives Participant. The
 * display name and the avatar icon both depend on that role.
 */
using System;
using MelneDor.Common.Applications.Interfaces;

namespace ClmPlayer.Model
{
    public class ParticipantInfo
    {
        public string Id { get; }
        private string _firstName;
        private string _lastName;
        private string _role;
        private readonly string _hostMeLabel;
        /// <summary>
        /// This constructor leaves _hostMeLabel null, so DisplayName never appends the label for
        /// participants built from the interface.
        /// </summary>
        public ParticipantInfo (IRemoteClmParticipant participant)
        {
            Id = participant.id;
            _role = participant.role;
            _firstName = participant.firstName;
            _lastName = participant.lastName;
        }           

        public ParticipantInfo(string id, string firstName, string lastName, ParticipantRole role, string hostMeLabel) 
        {
            Id = id;
            _firstName = firstName;
            _lastName = lastName;
            // Stores the enum name, which Role parses back. Host becomes "Host", which matches
            // "host" ignoring case.
            _role = role.ToString();
            _hostMeLabel = hostMeLabel;
        }

        /// <summary>
        /// Example: first name "A", last name "B", role Host and label "X" gives "A B X". Any other
        /// case gives "A B".
        /// </summary>
        public string DisplayName => Role == ParticipantRole.Host && !string.IsNullOrEmpty(_hostMeLabel) 
            ? $"{_firstName} {_lastName} {_hostMeLabel}" : _firstName + " " + _lastName;

        public ParticipantRole Role => _role.Equals("host", StringComparison.OrdinalIgnoreCase) ? ParticipantRole.Host : _role.Equals("participant", StringComparison.OrdinalIgnoreCase) ? ParticipantRole.Participant : ParticipantRole.Participant;

        /// <summary>
        /// Hosts get the generic-user avatar, and every other role gets the professional avatar.
        /// </summary>
        public string IconSource => Role switch
        {
            ParticipantRole.Host => "ms-appx:///CRMDesktopResources/CLMPLayer/Assets/AvatarGenericUser.svg",
            ParticipantRole.Participant or _ => "ms-appx:///CRMDesktopResources/CLMPLayer/Assets/AvatarProfessional.svg"
        };
    }
}

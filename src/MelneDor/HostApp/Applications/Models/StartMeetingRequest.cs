/*
 * Plain settable strings describing a meeting start request: meeting id, token, endpoint, user id
 * and name, API base, a second meeting id, a meeting password and several short-named values. No
 * validation happens here.
 */
namespace MelneDor.HostApp.Applications.Models
{
    public class StartMeetingRequest
    {
        public string MeetingId { get; set; }

        public string Token { get; set; }

        public string Endpoint { get; set; }

        public string UserId { get; set; }

        public string Username { get; set; }

        public string BaseApi { get; set; }

        public string jid { get; set; }

        public string stl { get; set; }

        public string msu { get; set; }

        public string mcr { get; set; }

        public string c { get; set; }

        public string tortenexMeetingId { get; set; }

        public string meetingPassword { get; set; }
    }
}

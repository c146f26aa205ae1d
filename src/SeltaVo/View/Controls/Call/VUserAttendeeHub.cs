namespace SeltaVo.View.Controls.Call
{
    public partial class VUserAttendeeHub
    {
    }
}

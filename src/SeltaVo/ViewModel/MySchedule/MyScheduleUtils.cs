/*
 * Declares an empty helper class that has no members.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Net.NetworkInformation;
using System.Text.Json.Serialization;
using System.Timers;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Utils;



namespace SeltaVo.ViewModel.MySchedule
{
    internal class MyScheduleUtils
    {


    }
}

/*
 * Plain data holder for one styled piece of text: its string, font weight and foreground color.
 */
using Tortenex.CrmDesktop.Views.Interfaces;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class TextRun : ITextRun
    {
        public string Text { get; set; }

        public TextRunFontWeight FontWeight { get; set; }

        public TextRunColor ForegroundColor { get; set; }
    }



}

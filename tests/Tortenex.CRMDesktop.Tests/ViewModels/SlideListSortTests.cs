using System;
using System.Collections.Generic;
using System.Linq;
using MelneDor.Common.Applications.Models;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ViewModels
{
    /// <summary>
    /// The slide list's column headers: a header's sort direction drives its comparer, which orders
    /// the slides by the column and breaks ties by slide name.
    /// </summary>
    public class SlideListSortTests
    {
        private static PresentationSlide Slide(string name, DateTime? lastOpened) =>
            new PresentationSlide(null, null, new LogicalKeyMessage(new MKeyMessage()) { Name = name },
                MediaType.Html, lastOpened, "", PresentationStatus.Downloaded, _ => { });

        private static List<string> Sorted(GridHeaderVM header, params PresentationSlide[] slides) =>
            slides.OrderBy(s => s, header.PresentationSlideComparer).Select(s => s.SlideName).ToList();

        [Fact]
        public void HeaderDirectionOrdersByLastOpenedWithNameTieBreak()
        {
            var header = new GridHeaderVM { PresentationSlideComparer = new PresentationSlideComparer(PresentationSlideColumn.LastOpened) };
            var day = new DateTime(2024, 5, 1);
            var slides = new[] { Slide("b", day), Slide("never", null), Slide("a", day), Slide("new", day.AddDays(1)) };

            header.SortDirection = Direction.Up;
            Assert.Equal(new[] { "never", "a", "b", "new" }, Sorted(header, slides));

            // Descending flips the column, but equal dates still sort by name ascending.
            header.SortDirection = Direction.Down;
            Assert.True(header.PresentationSlideComparer.IsSortDescending);
            Assert.Equal(new[] { "new", "a", "b", "never" }, Sorted(header, slides));

            header.SortDirection = header.SortDirection.Invert();
            Assert.False(header.PresentationSlideComparer.IsSortDescending);
        }
    }
}

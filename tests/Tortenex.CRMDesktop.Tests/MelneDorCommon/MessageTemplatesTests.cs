/*
 * Tests which message templates the data service offers for the current presentation and when the
 * feature counts as enabled. The stored data and the share settings are stubs built by Answers.
 * Each stubbed member returns the value listed under its name, with properties listed under their
 * getter names.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    [Collection(LocatorCollection.Name)]
    public class MessageTemplatesTests
    {
        /// <summary>
        /// Every template is in English; only id, text, status and record type vary.
        /// </summary>
        private static message_template__v Template(string id, string text, string status, string type) =>
            new message_template__v { id = id, message_template_text__v = text, message_template_status__v = status, object_type__v = type, language__v = "en" };

        [Fact]
        public void TemplatesShownAreApprovedUniversalOnesAndManualOnesAssignedToThePresentationInNaturalOrder()
        {
            Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.Initialize(true);
            // The locator gets a stub user object service before the data service is built.
            Locator.Use(b => b.RegisterInstance(Answers.For<IUserObjectService>(new())));
            // Record type ids UNI, MAN and MTC mark universal templates, manually assigned ones,
            // and the content rows that link a template to a presentation.
            var stored = Answers.For<IMessageTemplatesDataBaseService>(new()
            {
                ["get_DoesDataExist"] = true,
                ["get_CurrentUser"] = null,
                ["get_MessageTemplateUniversalRecordTypeId"] = "UNI",
                ["get_MessageTemplateManualAssignRecordTypeId"] = "MAN",
                ["get_MessageTemplateContentRecordTypeId"] = "MTC",
                ["GetMessageTemplates"] = new List<message_template__v>
                {
                    Template("T1", "Reminder 10", "approved__v", "UNI"),
                    Template("T2", "Reminder 2", "approved__v", "UNI"),
                    Template("T3", "Staged note", "staged__v", "UNI"),       // staged: testers only
                    Template("T4", "Assigned here", "approved__v", "MAN"),
                    Template("T5", "Assigned elsewhere", "approved__v", "MAN"),
                    Template("T6", "Other kind", "approved__v", "OTHER"),
                },
                ["GetMessageTemplateContents"] = new List<message_template_content__v>
                {
                    new() { object_type__v = "MTC", clm_presentation__v = "P1", message_template__v = "T4" },
                    new() { object_type__v = "MTC", clm_presentation__v = "P9", message_template__v = "T5" },
                    new() { object_type__v = "OTHER", clm_presentation__v = "P1", message_template__v = "T5" },
                },
            });
            // The presentation shown is P1, which decides which manual templates apply.
            var share = Answers.For<IShareProperties>(new() { ["get_Presentation"] = new LogicalPresentation(new MCLMPresentation { id = "P1" }) });

            var templates = new MessageTemplatesDataService(share, stored, null, null);

            Assert.True(templates.IsEnabled);
            // T4 is linked to P1 by an MTC row, while T5 is linked only to P9, since its P1 row is
            // of another type. T6 is of no known type, and staged T3 is dropped with no current
            // user. Sorting by text puts Reminder 2 before Reminder 10, a natural order.
            Assert.Equal(new[] { "Assigned here", "Reminder 2", "Reminder 10" }, templates.ValidMessageTemplates.Select(x => x.message_template_text__v));
        }

        [Fact]
        public void WithoutStoredDataTheFeatureIsOff()
        {
            Locator.Use(b => b.RegisterInstance(Answers.For<IUserObjectService>(new())));
            var stored = Answers.For<IMessageTemplatesDataBaseService>(new() { ["get_DoesDataExist"] = false });

            // No stored data turns the feature off, and the null share settings cause no failure.
            Assert.False(new MessageTemplatesDataService(null, stored, null, null).IsEnabled);
        }
    }
}

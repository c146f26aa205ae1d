/*
 * Exercises small helpers one at a time, with no service locator: XAML value converters, turning a
 * JSON array into plain values, the JSON shape of an identity batch request, running a task
 * synchronously, and unzipping a stream. Each test builds its inputs inline, so nothing is shared
 * between tests.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Newtonsoft.Json.Linq;
using SeltaVo.Sync.Vault;
using SeltaVo.Utils;
using SeltaVo.View.Converter;
using Tortenex.CrmDesktop.Views.Converters;
using Tortenex.CrmDesktop.Views.Converters.Catalog;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore;

public class CoreHelperTests
{
    [Fact]
    public void CatalogConverters_TellNullEmptyAndZeroFromValues()
    {
        // A whitespace-only string counts as empty, so the converter gives false.
        Assert.Equal(false, new NullOrEmptyStringToBooleanFalseConverter().Convert("  ", typeof(bool), null, null));
        Assert.Equal(true, new NullOrEmptyStringToBooleanFalseConverter().Convert("a", typeof(bool), null, null));
        // A boxed 0 is a value, not an empty text.
        Assert.Equal(true, new NullOrEmptyStringToBooleanFalseConverter().Convert(0, typeof(bool), null, null));
        // The converter accepts decimal and long as well as int: 0m collapses, while 2L stays
        // visible.
        Assert.Equal(Visibility.Collapsed, new ZeroToVisibilityCollapsedConverter().Convert(0m, typeof(Visibility), null, null));
        Assert.Equal(Visibility.Visible, new ZeroToVisibilityCollapsedConverter().Convert(2L, typeof(Visibility), null, null));
        Assert.Equal(true, new NullToBooleanTrueConverter().Convert(null, typeof(bool), null, null));
    }

    [Fact]
    public void StringJoin_UsesTheParameterAsSeparatorAndSkipsNulls()
    {
        var converter = new StringJoinConverter();
        // With no parameter the items join with ", ", and the null entry is skipped rather than
        // written as an empty item.
        Assert.Equal("a, b", converter.Convert(new List<string> { "a", null, "b" }, typeof(string), null, null));
        Assert.Equal("a;b", converter.Convert(new[] { "a", "b" }, typeof(string), ";", null));
        // A plain string is returned whole rather than joined character by character, which would
        // give "a;b".
        Assert.Equal("ab", converter.Convert("ab", typeof(string), ";", null));
    }

    [Fact]
    public void EnumAndTagTests_CompareByName()
    {
        // The value's enum name is compared with the parameter text. Collapsed equals "Collapsed",
        // so the result is Visible; Visible does not, so the result is Collapsed.
        Assert.Equal(Visibility.Visible, new EnumEqualsValueToVisibiltyConverter().Convert(Visibility.Collapsed, typeof(Visibility), "Collapsed", null));
        Assert.Equal(Visibility.Collapsed, new EnumEqualsValueToVisibiltyConverter().Convert(Visibility.Visible, typeof(Visibility), "Collapsed", null));
        Assert.Equal(false, new TagValueTest().Convert(null, typeof(bool), "x", null));
        Assert.Equal(1, new OrderLineStringToMaxLinesConverter().Convert("ID-1", typeof(int), null, null));
        Assert.Equal(2, new OrderLineStringToMaxLinesConverter().Convert(null, typeof(int), null, null));
    }

    [Fact]
    public void ToObjArray_GivesPrimitiveValuesAndKeepsNestedTokens()
    {
        // Json.NET keeps integers as Int64, so 2 comes back as 2L. A JSON null becomes a C# null,
        // and the nested array stays a JArray.
        var values = JArray.Parse("[\"A\", 2, null, [1]]").ToObjArray();
        Assert.Equal("A", values[0]);
        Assert.Equal(2L, values[1]);
        Assert.Null(values[2]);
        Assert.IsType<JArray>(values[3]);
    }

    [Fact]
    public void IdentityGetBatchRequest_SerializesTheIdsByObject()
    {
        var ids = new Dictionary<string, List<string>> { ["account__v"] = new() { "1", "2" } };
        // The expected text shows the dictionary serialized by System.Text.Json under a lower-case
        // "identities" property.
        var json = JsonSerializer.Serialize(new IdentityGetBatchRequest<Dictionary<string, List<string>>>(ids));
        Assert.Equal("{\"identities\":{\"account__v\":[\"1\",\"2\"]}}", json);
    }

    [Fact]
    public void RunSync_GivesTheCallerItsContextBackWhenTheTaskFails()
    {
        // The caller's context is captured so the test can check that RunSync puts it back even
        // though the task faulted.
        var before = SynchronizationContext.Current;
        try
        {
            // The task's exception arrives wrapped in an AggregateException, not thrown as the
            // InvalidOperationException itself.
            Assert.Throws<AggregateException>(() => AsyncHelpers.RunSync<int>(() => Task.FromException<int>(new InvalidOperationException("down"))));
            Assert.Same(before, SynchronizationContext.Current);
        }
        finally
        {
            // Restored whatever happens, so a failing assert cannot leave another context on this
            // thread for later tests.
            SynchronizationContext.SetSynchronizationContext(before);
        }
    }

    [Fact]
    public void UnZipStream_FailsWhenAnEntryFailsEvenIfALaterOneIsWritten()
    {
        var folder = Directory.CreateTempSubdirectory("crm-unzip-");
        try
        {
            using var zip = new MemoryStream();
            // leaveOpen is true so the memory stream stays usable after the archive is disposed
            // and its entries are written.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                // This entry makes UnZipStream create a pages folder before it reaches the next
                // entry.
                archive.CreateEntry("pages/a.html");
                // A file entry named like the folder just made cannot be written.
                archive.CreateEntry("pages");
                archive.CreateEntry("index.html");
            }

            // The result is false overall, yet index.html, which comes after the failing entry,
            // exists: extraction goes on past a failed entry and still reports failure.
            Assert.False(ZipUtils.UnZipStream(folder, zip));
            Assert.True(File.Exists(Path.Combine(folder.FullName, "index.html")));
        }
        finally
        {
            // The recursive delete also removes everything that was extracted.
            folder.Delete(true);
        }
    }
}

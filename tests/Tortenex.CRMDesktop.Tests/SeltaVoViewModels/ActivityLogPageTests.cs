using SeltaVo.ViewModel.SettingsPane;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The activity log page reads the last lines of the log file, newest first.
    /// </summary>
    public class ActivityLogPageTests
    {
        [Fact]
        public async Task A_log_shorter_than_the_asked_count_is_read_whole()
        {
            var file = Path.GetTempFileName();
            try
            {
                await File.WriteAllTextAsync(file, "2024-01-02 10:00;login;ok\n2024-01-02 10:05;sync;ok\n");

                var lines = await VMActivityLogPage.ReadLastNLinesFromFileAsync(file, 10);

                Assert.Equal(new[] { "2024-01-02 10:05;sync;ok\n", "2024-01-02 10:00;login;ok\n" }, lines);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
